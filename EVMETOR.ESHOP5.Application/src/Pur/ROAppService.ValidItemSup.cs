/*
 * Decides whether an item may go on a purchase sheet, returning 1 when it may and 0 with a reason
 * written to msg when it may not. If the main-supplier setting is on and the sheet has a supplier,
 * the item's main supplier is looked up and must match that supplier. For trade type "1" or a
 * non-"0000" branch header, the lookup first uses the store's self-purchase price row, then falls
 * back to checkItemNo. If the setting is off, those sheets instead need an active self-purchase
 * record for the store. A positive build-days setting then rejects items whose build date is too
 * old.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>{
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";//当前采购申请单的交易类型(0按商品【商品采购供应商】验证，1按门店【自采商品】验证)
            // bool.Parse throws a FormatException if the converted text is not "true" or "false"
            // in some casing.
            bool isBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;//当前采购申请单是否为加盟采购
            string branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";//当前采购申请单的分店ID
            string branchNo = queryParams.ContainsKey("branch_no") ? SIConverter.TryStr(queryParams["branch_no"]) : "";
            if (_poSetSrv.UseMainSupply())
            {
                // A missing key gives an empty supplier, which skips the whole main-supplier
                // check.
                string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                if (!string.IsNullOrEmpty(supplyNo))//门店采购单若无供应商，则不执行主供应商判断。严格来说扩大了，无供应商也可以保存，但为了方便也不改动更多
                {
                    string mainSupplyNo = string.Empty;
                    #region 属于加盟商的自采加盟采购单加强验证
                    if (tradeType == "1" || branchHeader != "0000")
                    {
                        // Trade type "1" uses the sheet's own branch_no, otherwise the branch
                        // header; for example, trade type "0" with header "0012" looks up store
                        // "0012".
                        string selfBranchNo = tradeType == "1" ? branchNo : branchHeader;
                        // Only active (status "1") self-purchase rows that also have a price row
                        // for the same branch and item count. DefaultIfEmpty("") makes First
                        // return "" instead of throwing when nothing matches.
                        var mainSup = base.Repository.t_bd_item_self.Join(base.Repository.t_pc_branch_price,
                                                                            its => new { its.branch_no, its.item_no },
                                                                            ibs => new { ibs.branch_no, ibs.item_no },
                                                                            (its, ibs) => new { its, ibs })
                                                                            .Where(Y => Y.its.branch_no == selfBranchNo && Y.its.status == "1" && Y.its.item_no == item_no)
                                                                            .Select(Y => Y.ibs.supcust_no).DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(mainSup))
                        {
                            // This runs when no such row exists or its supplier is empty.
                            mainSup = checkItemNo(item_no, curOperId);
                        }
                        mainSupplyNo = mainSup;
                    }
                    else
                    {
                        mainSupplyNo = checkItemNo(item_no, curOperId);
                    }
                    #endregion
                    // An empty main supplier lets the item pass, and both sides are trimmed, so
                    // "S01 " matches "S01".
                    if (!string.IsNullOrEmpty(mainSupplyNo) && mainSupplyNo.Trim() != supplyNo.Trim())
                    {
                        msg = $"该商品【{item_no}】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
            }
            else if (tradeType == "1" || branchHeader != "0000")
            {
                string selfBranchNo = tradeType == "1" ? branchNo : branchHeader;
                // Any active row for this store and item is enough.
                var items = base.Repository.t_bd_item_self.Where(its => its.branch_no == selfBranchNo && its.item_no == item_no && its.status == "1").Select(its => its.item_no).ToList();
                if (items.Count() == 0)
                {
                    msg = $"商品【{item_no}】不是加盟商【{selfBranchNo}】的自采商品！";
                    return 0;
                }
            }
            #region 采购申请单时验证限购天数
            // Zero or a negative value turns the age check off.
            int buildDays = _poSetSrv.PurBuildDaysItem();
            if (buildDays > 0)
            {
                var item_info = base.Repository.t_bd_item_info.FirstOrDefault(t => t.item_no == item_no);
                // Unknown items and items with no build date pass this check.
                if (item_info != null)
                {
                    if (item_info.build_date != null)
                    {
                        // With buildDays 30, the cutoff is midnight 30 days ago. An item built 31
                        // days ago fails, and one built later that day passes.
                        DateTime dateTime = DateTime.Today.AddDays(-buildDays);
                        if (item_info.build_date.Value < dateTime)//建档日期小于截至日期
                        {
                            msg = $"商品【{item_no}】建档时间【{item_info.build_date.Value:yyyy-MM-dd}】已经超出采购限制天数{buildDays}！";
                            return 0;
                        }
                    }
                }
            }
            #endregion
            // Reaching here means every enabled check passed.
            return 1;
        }
    }
}
