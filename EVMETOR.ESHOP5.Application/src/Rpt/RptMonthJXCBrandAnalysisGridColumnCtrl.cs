/*
 * Appends the rights-dependent money columns to the brand-level monthly stock-movement grid. After
 * the base class has processed cols, ten amount settings are built and the operator's price rights
 * are read once. Then either all ten columns are appended (RptCostPriceView), or only the groups
 * that the four finer rights allow. No untaxed purchase column is built here, so PropertyCostViwe
 * unlocks pi_amt alone. On either path each column is added at most once, and cols is changed in
 * place.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCBrandAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, so the amount columns appended below follow whatever
            // columns it leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            // Used only for the single GetPriceRights call below.
            var service = new OperGrantService();
            // All settings here share one display shape. The width is 80, or 100 for the three
            // cost columns. Cells are right-aligned with centred headers and use the amount
            // formatter. The string flags are sortable "1", hidden "0", checkbox "0" and isPrint
            // "1". Only field, title, width and orderIndex vary, and none of the settings sets
            // flag.
            var col_so_amt = new t_sys_grid_column_setting
            {
                field = "so_amt",
                title = "批发金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            var col_avg_cost_amt = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            // orderIndex 7 for the opening cost amount is lower than any other column set up here,
            // for example pi_amt 10 and so_amt 12.
            var col_init_amt = new t_sys_grid_column_setting
            {
                field = "init_amt",
                title = "期初成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            var col_pi_amt = new t_sys_grid_column_setting
            {
                field = "pi_amt",
                title = "采购金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            var col_pos_amt = new t_sys_grid_column_setting
            {
                field = "pos_amt",
                title = "pos金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };

            var col_cost_change_amt = new t_sys_grid_column_setting
            {
                field = "cost_change_amt",
                title = "成本调整金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };
            var col_oo_amt = new t_sys_grid_column_setting
            {
                field = "oo_amt",
                title = "其它金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            // The cost amounts for transfers out, transfers in and other movements take orderIndex
            // 36, 37 and 38, after cost_change_amt at 25.
            var col_mo_cost_amt = new t_sys_grid_column_setting
            {
                field = "mo_cost_amt",
                title = "调出成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""
            };
            var col_mi_cost_amt = new t_sys_grid_column_setting
            {
                field = "mi_cost_amt",
                title = "调入成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 37,
                operId = ""
            };
            var col_oo_cost_amt = new t_sys_grid_column_setting
            {
                field = "oo_cost_amt",
                title = "其他成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };
            // Read once; each Contains below tests this same result, so rights are judged as they
            // stand at this call.
            var priceRights = service.GetPriceRights(operId);
            // RptCostPriceView short-circuits the checks: all ten columns are added and none of
            // the finer checks in the else branch runs.
            if (priceRights.Contains(PriceGrantType.RptCostPriceView))
            {
                // These ten Add calls fix the list order, which does not follow orderIndex: so_amt
                // (12) goes in before init_amt (7).
                cols.Add(col_so_amt);
                cols.Add(col_init_amt);
                cols.Add(col_pi_amt);
                cols.Add(col_avg_cost_amt);
                cols.Add(col_mo_cost_amt);
                cols.Add(col_mi_cost_amt);
                cols.Add(col_oo_cost_amt);
                cols.Add(col_pos_amt);
                cols.Add(col_oo_amt);
                cols.Add(col_cost_change_amt);
            }
            else
            {
                // Without RptCostPriceView, the four checks run in turn and each can add its own
                // group. For example, an operator holding only CostPriceView and PropertyCostViwe
                // gets oo_amt, cost_change_amt, avg_cost_amt, mo_cost_amt, mi_cost_amt,
                // oo_cost_amt and init_amt, then pi_amt, eight columns in all.
                if (priceRights.Contains(PriceGrantType.RetailPriceView))
                {
                    cols.Add(col_pos_amt);
                }
                if (priceRights.Contains(PriceGrantType.CostPriceView))
                {
                    cols.Add(col_oo_amt);
                    cols.Add(col_cost_change_amt);
                    cols.Add(col_avg_cost_amt);
                    cols.Add(col_mo_cost_amt);
                    cols.Add(col_mi_cost_amt);
                    cols.Add(col_oo_cost_amt);
                    cols.Add(col_init_amt);
                }
                // so_amt is shown only with BatchPriceView or RptCostPriceView.
                if (priceRights.Contains(PriceGrantType.BatchPriceView))
                {
                    cols.Add(col_so_amt);
                }
                // Adds pi_amt alone; unlike the per-item analysis grid, there is no untaxed
                // purchase column to pair with it.
                if (priceRights.Contains(PriceGrantType.PropertyCostViwe))
                {
                    cols.Add(col_pi_amt);
                }

            }
        }
    }
}
