/*
 * Extends the historical stock report grid with money columns that only some operators may see.
 * After the base handling of the column list, it builds one setting object per amount column,
 * reads the operator's price rights, and appends columns to the caller's list. Full cost rights
 * get every column and stop there; each other right adds its own subset. The opening, closing and
 * transfer-out cost columns also need the init_settle_price system setting to be "1".
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt {
    public class RptHistoricalStockGridColumnCtrl : BaseGridColumnCtrl {
        /// <summary>
        /// Runs the base handling first and then only appends to cols. Nothing here removes or
        /// reorders entries, and an operator with none of the checked rights leaves cols as the
        /// base left it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService service = new OperGrantService();

            // Each column is built fresh on every call with the same flag, right alignment and
            // amount formatter. Only mo_cost_amt below is marked sortable.
            t_sys_grid_column_setting co020 = new t_sys_grid_column_setting { flag = "RptHistoricalStock",field="init_amt", title = "期初成本金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden="0", checkbox="0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting co021 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "settle_amt", title = "结存金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };

            t_sys_grid_column_setting co022 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "pi_amt", title = "采购金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting co023 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "so_amt", title = "批发金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting co024 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "pos_amt", title = "pos金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting co025 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "pos_ret_amt", title = "pos退货金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting co026 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "mi_amt", title = "调入金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting co027 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "mo_amt", title = "调出金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
           
            t_sys_grid_column_setting co028 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "mo_cost_amt", title = "调出成本金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };


            t_sys_grid_column_setting co029 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "avg_cost_amt", title = "销售成本", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            t_sys_grid_column_setting co030 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "avg_profit_amt", title = "销售毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };

            // priceRights is only queried with Contains, so the order of the rights does not
            // affect the result.
            var priceRights = service.GetPriceRights(operId);
            // Full cost rights add all the columns. With the setting at "1" the list grows by 11;
            // with any other value it grows by 8.
            if (priceRights.Contains(PriceGrantType.CostPrice)) {//显示价格+进价
                ISysSettingService sysSettingService = new SysSettingService();
                // Only the exact string "1" shows the opening cost, closing amount and
                // transfer-out cost columns.
                if (sysSettingService.GetSystemValByVarId("init_settle_price", "0") == "1") {
                    cols.Add(co020);
                    cols.Add(co021);
                    cols.Add(co028);
                   
                }
                cols.Add(co022);
                cols.Add(co023);//批发金额
                cols.Add(co024);
                cols.Add(co025);

                cols.Add(co029);
                cols.Add(co026);
                cols.Add(co027);


                cols.Add(co030);
                // Returning here keeps the later checks from adding a column twice. An operator
                // with both CostPrice and RetailPrice would otherwise get pos_amt and pos_ret_amt
                // a second time.
                return;
            }
            // The remaining checks are not exclusive, so rights combine. Their column sets do not
            // overlap, so each column is still added at most once.
            if (priceRights.Contains(PriceGrantType.RetailPrice)) {//显示价格
                cols.Add(co024);
                cols.Add(co025);
            }
            // Cost-only rights repeat the setting-gated trio but add only sales cost and gross
            // profit. They do not add the purchase, wholesale, pos or transfer amounts.
            if (priceRights.Contains(PriceGrantType.CostPriceWithoutRetail)) {//显示进价
                ISysSettingService sysSettingService = new SysSettingService();
                if (sysSettingService.GetSystemValByVarId("init_settle_price", "0") == "1") {
                    cols.Add(co020);
                    cols.Add(co021);
                    cols.Add(co028); 
                }
                cols.Add(co029);
                cols.Add(co030);
            }
            if (priceRights.Contains(PriceGrantType.PricePeragreement)) {//显示进货价
                cols.Add(co022);
            }
            if (priceRights.Contains(PriceGrantType.WholesalerPrice)) {//显示批发价
                cols.Add(co023);
            }
            // Transfer rights show the transfer-in and transfer-out amounts but not mo_cost_amt,
            // which stays behind the cost rights and the setting.
            if (priceRights.Contains(PriceGrantType.TransferPrice)) {//显示调拨价（调入出）
                cols.Add(co026);
                cols.Add(co027);
            }
        }
    }
}
