/*
 * Builds the extra SQL filter text for the purchase item query and turns source items into new
 * PIItemDTO instances. GetExtraWhereSQL reads query parameters with defaults, always adds a
 * sale-flag and stock/combine filter, then appends supplier, build-date and own-branch
 * restrictions as literal SQL fragments whose values pass through SqlQuote. It also sets the
 * shared isJiaMengPurchase field to true when the current operator's branch qualifies. GetItemsEx
 * fills custom attribute names, copies the item through Convert2ItemDTO_new, then applies
 * fresh-item handling and RefreshItemDTO to the copy.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public override string GetExtraWhereSQL(Dictionary<string, dynamic> dicQueryParams)
        {
            // Missing keys fall back to TradeType "0", IsBranchLeague false, BranchHeader "0000"
            // and an empty CurrentBranchNo; IsBranchLeague must hold text bool.Parse accepts, such
            // as "true" or "false".
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            // Always applied: a null sale_flag passes, flags '2' and '3' are excluded, and the
            // item must be a stock item or a combined item.
            string sql = " and (bp.sale_flag is null or (bp.sale_flag <> '2' and bp.sale_flag <> '3')) and  (ii.item_stock = '1' or ii.combine_sta = '1') ";
            // Supplier filtering needs both the main-supply setting and a supplyNo key; an empty
            // supplyNo adds nothing.
            if (_poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
            {
                string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    if (_poSetSrv.UseMainSupply())
                    {
                        // In branch-league mode the item must be an active own item of the chosen
                        // branch and have a price row for that branch from this supplier.
                        if (isBranchLeague)
                        {
                            // TradeType "1" uses the current branch, otherwise the branch header;
                            // for example TradeType "0" with no BranchHeader key gives "0000".
                            string branchNo = tradeType == "1" ? currentBranchNo : branchHeader;
                            sql += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", SqlQuote(branchNo), SqlQuote(supplyNo));
                        }
                        else
                        {
                            // Outside branch-league mode the item's main supplier must equal
                            // supplyNo.
                            sql += " and (ii.main_supcust = '" + SqlQuote(supplyNo) + "')";
                        }
                    }
                    else if (isBranchLeague)
                    {
                        string branchNo = tradeType == "1" ? currentBranchNo : branchHeader;
                        sql += string.Format(" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{0}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = ii.item_no and pc.supcust_no = '{1}') )", SqlQuote(branchNo), SqlQuote(supplyNo));
                    }
                }
            }
            //只显示最近若干天内建档的商品
            int buildDays = _poSetSrv.PurBuildDaysItem();
            // Zero or negative days turn the filter off; with 30, only items built on or after
            // midnight 30 days before today pass.
            if (buildDays > 0)
            {
                sql += string.Format(" AND (ii.build_date >= '{0:yyyy-MM-dd 00:00:00}') ", DateTime.Today.AddDays(-buildDays));
            }
            // Read from the database for the current operator, independent of the query
            // parameters, so these restrictions are added on top of any supplier filter above.
            var branchInfo = (from op in Repository.t_sys_operator
                              join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                              where op.oper_id == _curOperId
                              select new { branch_header = br.branch_header, trade_type = br.trade_type }).FirstOrDefault();
            if (branchInfo != null)
            {
                // A null branch_header also passes, since it differs from both "0000" and the
                // empty string.
                if (branchInfo.trade_type == "1" || (branchInfo.branch_header != "0000" && branchInfo.branch_header != ""))
                {
                    isJiaMengPurchase = true;
                    // Same choice as for the league filter, but using the stored trade type and
                    // the service's current branch.
                    string selfBranchNo = branchInfo.trade_type == "1" ? _curBranchNo : branchInfo.branch_header;
                    sql += " and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '" + SqlQuote(selfBranchNo) + "' and bis.status = 1)";
                    if (_poSetSrv.UseMainSupply())
                    {
                        // Without a supplyNo key the price row must match an empty supplier
                        // number.
                        string supcustNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        sql += " and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '" + SqlQuote(selfBranchNo) + "' and supcust_no = '" + SqlQuote(supcustNo) + "')";
                    }
                }
            }
            return sql;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal, for example a'b
        /// becomes a''b; null is returned as null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Copies selected fields into a new DTO; a null item_price becomes 0, spec is taken from
        /// purchase_spec, and fields not listed keep their defaults.
        /// </summary>
        private PIItemDTO Convert2ItemDTO_new(PIItemDTO item)
        {
            return new PIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price == null ? 0 : item.item_price,
                spec = item.purchase_spec,
                tax = item.tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.cost_price,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                product_area=item.product_area,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                item_picture = item.item_picture,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                combine_sta = item.combine_sta,
                fabric_name=item.fabric_name,
                lining_name=item.lining_name
            };
        }



        /// <summary>
        /// itemDTO is replaced by a new copy and msg may be extended; the fresh amount and weight
        /// flag are passed on to FreshItem.
        /// </summary>
        void GetItemsEx(ref PIItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, PIItemDTO item)
        {
            //取自定义属性
            if (isProCodeOpen)
            {
                try
                {
                    // Runs on the source item before the copy below, so any values it sets there
                    // reach the new DTO.
                    CompleteProCodeName_new(item);
                }
                catch (Exception ex)
                {
                    // A failure does not stop the method; the error is appended to msg as
                    // "previous;text:exception message".
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            itemDTO = Convert2ItemDTO_new(item);
            // real_qty is set from decFreshQty only when the item is both fresh and weighed.
            if (bFreshItem)
            {
                if (bFreshWgt)
                {
                    itemDTO.real_qty = decFreshQty;
                }
            }
            // Called even when bFreshItem is false; the flag is handed over for FreshItem to
            // decide.
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            //自动刷新数据
            RefreshItemDTO(itemDTO);
        }
    }
}
