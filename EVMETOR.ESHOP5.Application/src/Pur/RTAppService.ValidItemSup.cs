/*
 * Decides whether an item may go on this purchase sheet: 1 means it passes, 0 means it fails, and
 * msg then holds the reason. Trade settings come from queryParams, with defaults when keys are
 * missing. If the main-supplier setting is on and a supplyNo is given, the item's main supplier
 * must match it. If the setting is off, franchise trades accept only the branch's active
 * self-purchase items. Last, a positive PurBuildDaysItem rejects items whose build_date is too
 * old. The checks run in this order, and the first failure ends the call.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using EVMETOR.ESHOP5.Common;
    using Domain;
    using Entity;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Pur;
    using EVMETOR.ESHOP5.Domain.Pur.Contract;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// msg is assigned only on the paths that return 0.
        /// </summary>
        protected int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            var info = new { item_no = item_no };
            //获取交易分店参数
            var tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0"; //0直营,1加盟,2联盟
            // bool.Parse throws unless the stored text reads as true or false.
            var isBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            // A missing BranchHeader defaults to "0000", which the checks below treat as a
            // non-franchise trade.
            var branchHeader = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            var tradeBranchNo = queryParams.ContainsKey("branch_no") ? SIConverter.TryStr(queryParams["branch_no"]) : "";

            //是否启用主供应商
            if (_poSetSrv.UseMainSupply())
            {
                // Convert.ToString turns a null value into an empty string, so a null supplyNo
                // skips the check just like a missing one.
                var curSupplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
                var hasMainSupplyNo = string.Empty;
                if (!string.IsNullOrEmpty(curSupplyNo))
                {
                    //需要判断自采供应商
                    if (tradeType == "1" || branchHeader != "0000")
                    {
                        //加盟交易时拿加盟店匹配供应商【TradeType(1加盟)、BranchHeader不等0000】
                        var branchNo = tradeType == "1" ? tradeBranchNo : branchHeader;
                        // Active self-purchase rows are joined to branch prices on both branch_no
                        // and item_no, and the price row's supplier is taken. If several rows
                        // match, First picks whichever comes first.
                        var query = from master in this.Repository.t_bd_item_self
                                    join detail in Repository.t_pc_branch_price on
                                    new { master.branch_no, master.item_no } equals
                                    new { detail.branch_no, detail.item_no }
                                    where master.branch_no == branchNo && master.status == "1" && master.item_no == info.item_no
                                    select detail.supcust_no;
                        // DefaultIfEmpty("") makes First return an empty string rather than throw
                        // when nothing matches.
                        hasMainSupplyNo = query.DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(hasMainSupplyNo))
                        {
                            // When the branch has no match, the supplier comes from checkItemNo
                            // instead.
                            hasMainSupplyNo = checkItemNo(info.item_no, curOperId);
                        }
                    }
                    else
                    {
                        hasMainSupplyNo = checkItemNo(info.item_no, curOperId);
                    }

                    // Both sides are trimmed, so "S01 " matches "S01". If no main supplier is
                    // found, any chosen supplier is accepted.
                    if (!string.IsNullOrEmpty(hasMainSupplyNo) && hasMainSupplyNo.Trim() != curSupplyNo.Trim())
                    {
                        msg = "该商品【" + info.item_no + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
            }
            else {
                //非主供应商 加盟店需要判断商品是否是自采商品
                if (tradeType == "1" || branchHeader != "0000")
                {
                    //加盟交易时拿加盟店匹配供应商【TradeType(1加盟)、BranchHeader不等0000】
                    var branchNo = tradeType == "1" ? tradeBranchNo : branchHeader;
                    var item_nos = (from master in this.Repository.t_bd_item_self
                                    where master.branch_no == branchNo && master.item_no == info.item_no && master.status == "1"
                                    select master.item_no).ToList();
                    // When tradeType is "1" and branch_no was not passed, branchNo is "", and the
                    // message shows empty brackets.
                    if (item_nos.Count() == 0)
                    {
                        msg = "商品【" + info.item_no + "】不是加盟商【" + branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }

            var iBuildDays = _poSetSrv.PurBuildDaysItem();
            if (iBuildDays > 0)
            {
                //检查建档时间控制
                var item = this.Repository.t_bd_item_info.FirstOrDefault(t => t.item_no == info.item_no);
                // Items that are not found, or that have no build_date, pass this check.
                if (item != null && item.build_date != null)
                {
                    // With 30 days, the cutoff is midnight 30 days before today. An item built 31
                    // days ago is rejected, while one built 30 days ago passes because the
                    // comparison is strict.
                    var dDate = DateTime.Today.AddDays(-iBuildDays);
                    if (item.build_date.Value < dDate)
                    {
                        msg = string.Format("商品【{0}】建档时间【{1:yyyy-MM-dd}】已经超出采购限制天数{2}！", info.item_no, item.build_date.Value, iBuildDays);
                        return 0;
                    }
                }
            }

            return 1;
        }
    }
}
