/*
 * Narrows the shared base item query to the items of one supplier. A blank id returns the base
 * query unfiltered. With trade type "1" or a branch header other than "0000", an item qualifies if
 * it has an active row for one branch in t_bd_item_self and a matching branch price row naming the
 * supplier. Otherwise the item's main_supcust must equal id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> :
        BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO where TDetailDTO : BaseFSBusinessDetailDTO, new() where TItemDTO : BaseItemDTO where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {

        protected override IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo
          , Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> query = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            //表示商品的，根据供应商ID过滤
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Missing keys fall back to trade type "0", not league, and header "0000", which
                // together select the main-supplier branch below.
                string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
                var IsBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
                string head = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
                if (tradeType == "1" || head != "0000")//连锁门店统供取主供应商
                {
                    string branch;
                    // The branch is chosen by trade type. For example, tradeType "0" with header
                    // "0002" filters on branch "0002", while tradeType "1" uses the branch_no
                    // parameter, or "" if it is absent.
                    if (tradeType == "1")
                    {
                        branch = dicQueryParams.ContainsKey("branch_no") ? SIConverter.TryStr(dicQueryParams["branch_no"]) : "";
                    }
                    else {
                        branch = head;
                    }
            
                    // The join pairs each item row with the price row of the same branch and item,
                    // so the supplier is read per branch.
                    var supItemLst = (from its in this.Repository.t_bd_item_self
                                       join ibs in this.Repository.t_pc_branch_price on new { its.branch_no, its.item_no } equals new { ibs.branch_no, ibs.item_no }
                                       where its.branch_no == branch && its.status == "1" && ibs.supcust_no == id
                                       select its.item_no).AsQueryable();

                    // supItemLst is not materialised here, so the membership test is composed into
                    // the returned query rather than run now.
                    query = query.Where(i => supItemLst.Where(x => x == i.item_no).Any());
                }
                else
                {
                    query = query.Where(i => i.main_supcust == id);
                }
            }
            return query;
        }

    }

}
