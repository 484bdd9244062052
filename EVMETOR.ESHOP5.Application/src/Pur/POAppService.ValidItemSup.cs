/*
 * Checks whether an item may be added to a purchase receipt for the supplier and branch sent from
 * the screen, returning 1 when it passes and 0 with a message in msg when it does not. Trade type
 * and branch values are read from the parameter dictionary, with defaults for missing keys. With
 * main-supplier checking on, it finds the item's main supplier and rejects it when that differs
 * from the chosen supplier. With checking off, chain purchases need the item to be an active
 * self-purchase item of the branch. The item's build date is then checked against the configured
 * day limit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Application.Core;
using Master = EVMETOR.ESHOP5.Entity.t_pm_sheet_master;
using Detail = EVMETOR.ESHOP5.Entity.t_pm_sheet_detail;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单作业接口的实现
    /// </summary>
    public partial class POAppService :
        PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, Master, Detail>
    {
        /// <summary>
        /// 判断当前商品是否为当前供应商的商品
        /// </summary>
        /// <param name="item_no">商品编码</param>
        /// <param name="queryParams">界面传过来的参数</param>
        /// <param name="msg">若没通过返回信息</param>
        /// <returns></returns>
        private int ValidItemSup(string item_no, string curOperId, Dictionary<string, object> queryParams, ref string msg)
        {
            // A missing TradeType counts as "0"; only "1" makes the checks below use
            // CurrentBranchNo instead of BranchHeader.
            var tradeType = queryParams.ContainsKey("TradeType") ? SIConverter.TryStr(queryParams["TradeType"]) : "0";
            bool isBranchLeague = queryParams.ContainsKey("IsBranchLeague")
                ? bool.Parse(SIConverter.TryStr(queryParams["IsBranchLeague"], "false"))
                : false;

            // The "0000" default means that, without a BranchHeader key and with TradeType not
            // "1", both branches below treat the purchase as a store purchase.
            string BranchHeader = "0000";
            if (queryParams.ContainsKey("BranchHeader"))
                BranchHeader = SIConverter.TryStr(queryParams["BranchHeader"]);
            string CurrentBranchNo = "";
            if (queryParams.ContainsKey("CurrentBranchNo"))
                CurrentBranchNo = SIConverter.TryStr(queryParams["CurrentBranchNo"]);

            #region 开启供应商商品检查
            if (_poSetSrv.UseMainSupply())
            {
                var supplyNo = "";
                if (queryParams.ContainsKey("supplyNo"))
                    supplyNo = Convert.ToString(queryParams["supplyNo"]);

                string mainSupplyNo = string.Empty;
                // With no supplyNo there is nothing to compare against, so the main-supplier check
                // is skipped and only the build-days check can still fail.
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    var tmpItem = new
                    {
                        item_no = item_no
                    };
                    // Example: TradeType "0" with BranchHeader "0001" checks branch "0001";
                    // TradeType "1" checks CurrentBranchNo whatever the header is.
                    if (tradeType == "1" || BranchHeader != "0000")  //连锁采购
                    {
                        var tmpBranch = new
                        {
                            branchNo = tradeType == "1" ? CurrentBranchNo : BranchHeader
                        };
                        // Takes the supplier from the branch price row of an item that is an
                        // active ("1") self-purchase item of that branch.
                        var query = from its in Repository.t_bd_item_self
                                    join ibs in Repository.t_pc_branch_price

                                        on new { its.branch_no, its.item_no }
                                        equals new { ibs.branch_no, ibs.item_no }
                                    where its.branch_no == tmpBranch.branchNo
                                    && its.status == "1"
                                    && its.item_no == tmpItem.item_no
                                    select ibs.supcust_no;
                        // DefaultIfEmpty("") makes First return "" instead of throwing when no row
                        // matches, and an empty result falls back to checkItemNo.
                        var firstObj = query.DefaultIfEmpty("").First();
                        if (string.IsNullOrEmpty(firstObj))
                        {
                            mainSupplyNo = checkItemNo(tmpItem.item_no, curOperId);
                        }
                        else
                        {
                            mainSupplyNo = firstObj;
                        }
                    }
                    else  //门店采购
                    {
                        mainSupplyNo = checkItemNo(tmpItem.item_no, curOperId);
                    }

                    // An empty mainSupplyNo means no main supplier was found, so the item is
                    // accepted; both sides are trimmed, so "S01 " matches "S01".
                    if (!string.IsNullOrEmpty(mainSupplyNo) && mainSupplyNo.Trim() != supplyNo.Trim())
                    {
                        msg = "该商品【" + tmpItem.item_no + "】的主供应商与当前选择的供应商不符！";
                        return 0;
                    }
                }
            }
            else
            {
                if (tradeType == "1" || BranchHeader != "0000")  //连锁采购
                {
                    var tmpBranch = new
                    {
                        branchNo = tradeType == "1" ? CurrentBranchNo : BranchHeader
                    };
                    var tmpItem = new
                    {
                        item_no = item_no
                    };

                    var query = from its in Repository.t_bd_item_self
                                where its.branch_no == tmpBranch.branchNo
                                && its.item_no == tmpItem.item_no
                                && its.status == "1"
                                select its.item_no;
                    var itemNos = query.ToList();
                    // No active self-purchase row for this branch and item means the branch may
                    // not buy it.
                    if (itemNos.Count() == 0)
                    {
                        msg = "商品【" + tmpItem.item_no + "】不是加盟商【" + tmpBranch.branchNo + "】的自采商品！";
                        return 0;
                    }
                }
            }
            #endregion

            var buildDays = _poSetSrv.PurBuildDaysItem();
            // A limit of zero or less turns the build-date check off.
            if (buildDays > 0)
            {
                var tmpItem = new
                {
                    item_no = item_no
                };
                var item = Repository.t_bd_item_info.FirstOrDefault(t => t.item_no == tmpItem.item_no);

                // An item that is not found, or has no build date, passes this check.
                if (item != null && item.build_date != null)
                {
                    // Example: with buildDays 30, the limit is midnight 30 days before today;
                    // because the comparison is strict, an item built on that day passes and one
                    // built a day earlier fails.
                    DateTime limitDay = DateTime.Today.AddDays(0 - buildDays);
                    if (item.build_date.Value < limitDay)
                    {
                        msg = String.Format("商品【{0}】建档时间【{1:yyyy-MM-dd}】已经超出采购限制天数{2}！", tmpItem.item_no, item.build_date.Value, buildDays);
                        return 0;
                    }
                }
            }

            // 1 means every enabled check passed; msg is left unchanged.
            return 1;
        }
    }
}
