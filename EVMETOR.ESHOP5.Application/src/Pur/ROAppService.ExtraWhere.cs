/*
 * Builds the extra SQL filter for the purchase item query and turns a raw item record into the
 * item DTO the purchase screens use. GetExtraWhereSQL reads optional keys from the query
 * dictionary and the purchase settings service, then appends "and ..." clauses on the alias ii;
 * the result is meant to be joined onto a larger WHERE clause. GetItemsEx first fills custom
 * attribute names when asked, then copies the record through Convert2ItemDTO_new, applies the
 * fresh-item values, and refreshes the DTO. It reports attribute failures through the shared
 * message string rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 实现业务采购RO的AppServices
    /// </summary>
    public partial class ROAppService : PurchaseBusinessAppService
        <ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO,BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region override

        public override string GetExtraWhereSQL(Dictionary<string, dynamic> dicQueryParams)
        {
            // Each key is optional and falls back to a default: TradeType "0", IsBranchLeague
            // false, BranchHeader "0000", CurrentBranchNo empty. The variable named branchHeader
            // holds the TradeType value, not BranchHeader.
            string branchHeader = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse throws on any text other than true or false (case-insensitive), so a
            // value such as "1" fails here.
            bool b_isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string bh = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string cbn = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";
            string sSQL = "";

            #region 采购供应商对商品进行强制控制
            // The supplier filter applies only when the setting is on and the caller sent
            // supplyNo. An empty supplier number adds nothing.
            if (this._poSetSrv.UseMainSupply() && dicQueryParams.ContainsKey("supplyNo"))
            {

                string supNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                // Single quotes are doubled because the value is placed inside a quoted SQL
                // literal.
                supNo = supNo?.Replace("'", "''");

                if (!string.IsNullOrEmpty(supNo))
                {
                    if (this._poSetSrv.UseMainSupply())
                    {
                        if (b_isBranchLeague)
                        {
                            // With TradeType "1" the current branch is checked, otherwise the
                            // branch header; for example TradeType "0" and BranchHeader "0000"
                            // checks branch "0000".
                            var targetBranchNo = (branchHeader == "1" ? cbn : bh)?.Replace("'", "''");
                            // The item must be active in that branch's own item list and have a
                            // branch price from the chosen supplier. Both exists checks must pass.
                            sSQL += $@" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{targetBranchNo}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{targetBranchNo}' and pc.item_no = ii.item_no and pc.supcust_no = '{supNo}') )";
                        }
                        else
                        {
                            // Outside branch league mode, only items whose main supplier is the
                            // chosen supplier remain.
                            sSQL += " and (ii.main_supcust = '" + supNo + "')";
                        }
                    }
                    else
                    {
                        if(b_isBranchLeague)
                        {
                            var targetBranchNo = (branchHeader == "1" ? cbn : bh)?.Replace("'", "''");
                            sSQL += $@" and (exists(select top 1 1 from t_bd_item_self as item_self where item_self.branch_no = '{targetBranchNo}' and item_self.item_no = ii.item_no and status = '1') and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{targetBranchNo}' and pc.item_no = ii.item_no and pc.supcust_no = '{supNo}') )";
                        }
                    }
                } 
            }
            #endregion

            var limitDays = _poSetSrv.PurBuildDaysItem();
            if (limitDays > 0)
            {
                // Drops items built before midnight limitDays days ago; with 30, only items whose
                // build_date is on or after the start of the day 30 days back remain.
                sSQL += string.Format($@" AND (ii.build_date >= '{DateTime.Today.AddDays(-limitDays):yyyy-MM-dd 00:00:00}') ");
            }

            // Looks up the current operator's branch header and trade type. If the operator has no
            // matching branch row, the result is null and no clause is added.
            var jiaMeng = (from op in Repository.t_sys_operator
                           join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                           where op.oper_id == this._curOperId
                           select new
                           {
                               branch_header = br.branch_header,
                               trade_type = br.trade_type,
                           }).FirstOrDefault();
            if (jiaMeng != null)
            {
                // Applies when trade type is "1" or the branch header is neither "0000" nor empty.
                // For example, header "0000" with trade type "0" adds nothing.
                if (jiaMeng.trade_type == "1" || ((jiaMeng.branch_header != "0000") && jiaMeng.branch_header != ""))
                {
                    // This method only sets the shared flag to true and never clears it.
                    isJiaMengPurchase = true;
                    // Trade type "1" uses the current branch; otherwise it uses the operator
                    // branch's header.
                    var selfBranchNo = (jiaMeng.trade_type == "1" ? _curBranchNo : jiaMeng.branch_header)?.Replace("'", "''");
                    sSQL += $" and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '{selfBranchNo}' and bis.status = 1)";

                    var useMainSupply = _poSetSrv.UseMainSupply();
                    if (useMainSupply)
                    {
                        // If supplyNo is absent, the supplier literal becomes empty, so this
                        // subquery only matches prices stored with an empty supplier number. These
                        // clauses can repeat the supplier filter added above.
                        string supNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        supNo = supNo?.Replace("'", "''");
                        sSQL += $" and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '{selfBranchNo}' and supcust_no = '{supNo}')";
                    }
                }
            }

            return sSQL;
        }

        /// <summary>
        /// 获取商品的详细信息
        /// </summary>
        private void GetItemsEx(ref ROItemDTO itemDTO, ref string msg, Boolean isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, ROItemDTO item)
        {
            // Attribute names are filled on the source record before conversion, so they carry
            // into the new DTO.
            if (isProCodeOpen)
            {
                try
                {
                    this.CompleteProCodeName_new(item);
                }
                catch (Exception exc)
                {
                    // A failure is appended to msg after a semicolon, and conversion still goes
                    // on, so callers must check msg.
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", exc.Message);
                }
            }

            // Replaces whatever the caller passed in itemDTO with a new object built from item.
            itemDTO = this.Convert2ItemDTO_new(item);

            if (bFreshItem)
            {
                // real_qty is set from decFreshQty only when both fresh flags are true, and this
                // happens before FreshItem runs.
                if (bFreshWgt)
                {
                    itemDTO.real_qty = decFreshQty;
                }
            }
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            this.RefreshItemDTO(itemDTO);
        }

        /// <summary>
        /// 转换商品信息
        /// </summary>
        private ROItemDTO Convert2ItemDTO_new(ROItemDTO item)
        {
            // Fields not listed keep their defaults. A null item_price becomes 0, and spec is
            // taken from purchase_spec rather than a field named spec.
            ROItemDTO itemDTO = new ROItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0,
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
                product_area = item.product_area,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                item_picture = item.item_picture,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                combine_sta = item.combine_sta,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name
            };
            return itemDTO;
        }
        #endregion
    }
}
