/*
 * Builds the item query for the purchase item picker from the "itemNo", "requirePlace" and
 * "filterItemNoType" entries in the query dictionary and the current operator. A name search (or a
 * name-and-place search when requirePlace is set) is narrowed step by step: to the items a branch
 * has enabled, then by excluded combine_sta values, then by general validity, then by the extra
 * expressions built from the dictionary. Only the operator lookup runs at once; the returned
 * IQueryable is composed and runs when the caller enumerates it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 购进单应用服务
    /// </summary>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> :
        BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseFSBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        /// <summary>
        /// 基本查询条件方式获取商品列表
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // A missing key yields an empty string, so no item text filter is passed on; a key
            // that is present with a null value would throw on ToString.
            string itemStr = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"].ToString() : "");
            string filterItemNoType = "";
            filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"].ToString() : "");
            string requirePlace = "";
            requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"].ToString() : "");
            IQueryable<InnerItemInfo> items;
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemStr);
            }
            else
            {
                items = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemStr);
            }

            // Operator 1001 skips this branch restriction and sees the full search result.
            if (curOperId != "1001")
            {
                var operInfo = Repository.t_sys_operator.Join(
                        Repository.t_bd_branch_info,
                        op => op.branch_no,
                        br => br.branch_no,
                        (op, br) => new { op, br }
                    ).Where(p => p.op.oper_id == curOperId).Select(p => new { branch_header = p.br.branch_header, trade_type = p.br.trade_type }).FirstOrDefault();
                // If no operator row joins to a branch, no branch restriction is applied.
                if (operInfo != null)
                {
                    // && binds tighter than ||, so this reads: trade_type "1", or a branch_header
                    // that is neither "0000" nor empty.
                    if ((operInfo.trade_type == "1" || operInfo.branch_header != "0000" && operInfo.branch_header != ""))//234连锁买进按总部
                    {
                        // With trade_type "1", the current branch's own items are used; otherwise
                        // a header "0100" would use branch 0100's item list.
                        String branchNo = operInfo.trade_type == "1" ? curBranchNo : operInfo.branch_header;
                        // Kept as a query, not a list, so the Contains below stays inside the same
                        // database query.
                        IQueryable<String> supItemLst = Repository.t_bd_item_self.Where(its => its.branch_no == branchNo && its.status == "1").Select(its => its.item_no).AsQueryable<String>();
                        items = items.Where(i => supItemLst.Contains(i.item_no));
                    }
                }
            }
            if (!string.IsNullOrEmpty(filterItemNoType))
            {
                // Contains works on the string, so "12" excludes combine_sta values "1", "2" and
                // "12".
                items = items.Where(i => !filterItemNoType.Contains(i.combine_sta));//不能送货的类型
            }
            items = this.GetValidQueryableItems(items); //获取筛选有效的商品集合
            var whereExpress = CreateSelectItemWhereExpr(dicQueryParams);
            // Each expression is added with its own Where, so they all must hold.
            if (whereExpress != null && whereExpress.Count > 0)
            {
                foreach (var express in whereExpress)
                {
                    items = items.Where(express);
                }
            }
            return items;

        }
    }
}
