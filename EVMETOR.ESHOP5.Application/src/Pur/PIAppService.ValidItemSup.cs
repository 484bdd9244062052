/*
 * Decides whether an item may be added to a purchase sheet. It returns 1 to accept it, or 0 and
 * sets msg through the ref parameter. The checks run in order: first either a main-supplier match,
 * when the purchase setting enables it, or a self-purchase check for franchise branches; then an
 * age limit on the item's build date. The first failed check stops the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购进货单
    /// </summary>
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        /// <summary>
        /// msg is written only on rejection. Every queryParams key is optional and falls back to a
        /// default when absent.
        /// </summary>
        int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            string tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            bool IsBranchLeague = queryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false")) : false;
            // Any value other than the default "0000" sends the item through the franchise path
            // below, the same as trade type "1".
            string Branch_league_no = queryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(queryParams["BranchHeader"]) : "0000";
            string branch_no = queryParams.ContainsKey("branch_no") ? SIConverter.TryStr(queryParams["branch_no"]) : "";
            if (_poSetSrv.UseMainSupply())
            {
                // When no supplier is chosen, the main-supplier check is skipped entirely and only
                // the build-date limit applies.
                string supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    string main_supply = string.Empty;
                    if (tradeType == "1" || Branch_league_no != "0000")
                    {
                        //如果是加盟商版 直营加盟
                        string Branch_no = tradeType == "1" ? branch_no : Branch_league_no;
                        // Takes the supplier from the branch price row that joins to the branch's
                        // active self-purchase item. If several rows match, the first one returned
                        // is used, with no ordering applied.
                        var query = from its in Repository.t_bd_item_self
                                    join ibs in Repository.t_pc_branch_price
                                    on new { its.branch_no, its.item_no } equals  new {  ibs.branch_no ,  ibs.item_no}
                                    where its.branch_no == Branch_no 
                                    && its.status == "1"
                                    && its.item_no == item_no
                                    select ibs.supcust_no;
                        // DefaultIfEmpty("") makes the result an empty string when nothing
                        // matches, instead of First throwing.
                        main_supply = query.DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(main_supply))
                        {
                            // With no supplier recorded for the branch, falls back to the same
                            // lookup used for non-franchise branches.
                            main_supply = checkItemNo(item_no, curOperId);
                        }
                    }
                    else
                    {
                        main_supply = checkItemNo(item_no, curOperId);
                    }
                    // Both sides are trimmed, so "S01 " matches "S01". An item with no known main
                    // supplier is accepted.
                    if (!string.IsNullOrEmpty(main_supply) && main_supply.Trim() != supplyNo.Trim())
                    {
                        msg = "该商品【" + item_no + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
            }
            else if (tradeType == "1" || Branch_league_no != "0000")
            {
                //如果是加盟商版 直营加盟
                string Branch_no = tradeType == "1" ? branch_no : Branch_league_no;
                // Reached only when main-supplier mode is off. The item must be an active
                // self-purchase item of that branch.
                var query = from its in Repository.t_bd_item_self
                            where its.branch_no == Branch_no && its.item_no == item_no && its.status == "1"
                            select its.item_no;
                List<string> items = query.ToList();
                if (items.Count() == 0)
                {
                    msg = "商品【" + item_no + "】不是加盟商【" + Branch_no + "】的自采商品！";
                    return 0;
                }
            }
            var buildDays = _poSetSrv.PurBuildDaysItem();
            if (buildDays > 0)
            {
                var item = Repository.t_bd_item_info.FirstOrDefault(t => t.item_no == item_no);
                if (item != null)
                {
                    if (item.build_date.HasValue)
                    {
                        // With buildDays 30, an item built 31 days ago is rejected, while one
                        // built exactly 30 days ago passes because the comparison is strict. Items
                        // that are not found, or that have no build date, also pass.
                        var minDate = DateTime.Today.AddDays(-buildDays);
                        if (item.build_date.Value < minDate)
                        {
                            msg = string.Format("商品【{0}】建档时间【{1:yyyy-MM-dd}】已经超出采购限制天数{2}！", item_no, item.build_date.Value, buildDays);
                            return 0;
                        }
                    }
                }
            }
            return 1;
        }
    }
}
