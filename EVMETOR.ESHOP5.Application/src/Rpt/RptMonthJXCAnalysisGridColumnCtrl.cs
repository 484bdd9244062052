/*
 * Adds the money columns of the monthly stock-movement analysis grid according to the operator's
 * price rights. The override first lets the base class handle cols. It then builds eleven amount
 * column settings, reads the operator's rights once from OperGrantService and appends only the
 * columns those rights allow. Holding RptCostPriceView unlocks all eleven columns. Without it,
 * each of four narrower rights unlocks its own group, so on either path a column is added at most
 * once. The list passed in is changed in place and nothing is returned.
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
    public class RptMonthJXCAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs the shared handling before any amount column is appended, so whatever it does
            // to cols sees only the incoming columns, and the columns added below end up after
            // them in the list.
            base.DealColumnsWithOperRights(operId, cols);

            // Created for each call; its only use here is the single GetPriceRights lookup further
            // down.
            var service = new OperGrantService();
            // Every setting below has the same display shape: right-aligned values under a centred
            // header, the amount formatter, sortable, visible and printable, with no editor or
            // styler and an empty operId. The flags are strings such as "1" and "0", not booleans.
            // orderIndex differs per column, for example so_amt 21 and avg_cost_amt 24.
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
                orderIndex = 21,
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
                orderIndex = 24,
                operId = ""
            };
            // init_amt gets orderIndex 16, the lowest of the eleven, though it is not the first
            // one added to cols.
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
                orderIndex = 16,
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
                orderIndex = 19,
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
                orderIndex = 23,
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
                orderIndex = 34,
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
                orderIndex = 30,
                operId = ""
            };
            // From here on the columns are 100 wide instead of 80, and orderIndex runs from 37 to
            // 40. This setting is the only one in this method that also sets flag, to
            // "RptMonthJXCAnalysis".
            var col_pi_nottax_amt = new t_sys_grid_column_setting
            {
                flag = "RptMonthJXCAnalysis",
                field = "pi_nottax_amt",
                title = "不含税采购金额",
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
                orderIndex = 38,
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
                orderIndex = 39,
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
                orderIndex = 40,
                operId = ""
            };
            // Fetched once and tested with Contains for each right below, so every check judges
            // the same set of rights.
            var priceRights = service.GetPriceRights(operId);
            // RptCostPriceView overrides the finer rights: when it is present, all eleven columns
            // are added and the else branch with the other checks is skipped, whatever else the
            // operator holds.
            if (priceRights.Contains(PriceGrantType.RptCostPriceView))
            {
                // These eleven Add calls put the columns into cols in this order, which does not
                // follow their orderIndex values (21, 16, 19, 24, 38, 39, 40, 23, 30, 34, 37).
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
                cols.Add(col_pi_nottax_amt);
            }
            else
            {
                // Without RptCostPriceView, the four checks are independent and can all pass. For
                // example, an operator holding only RetailPriceView and BatchPriceView gets
                // pos_amt and then so_amt. An operator holding none of the five rights gets no
                // amount column at all.
                if (priceRights.Contains(PriceGrantType.RetailPriceView))
                {
                    cols.Add(col_pos_amt);
                }
                // CostPriceView unlocks the seven cost-side columns, including init_amt and
                // avg_cost_amt.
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
                if (priceRights.Contains(PriceGrantType.BatchPriceView))
                {
                    cols.Add(col_so_amt);
                }
                // PropertyCostViwe gates both purchase amounts, pi_amt and pi_nottax_amt, so in
                // this branch the untaxed purchase column never appears without pi_amt.
                if (priceRights.Contains(PriceGrantType.PropertyCostViwe))
                {
                    cols.Add(col_pi_amt);
                    cols.Add(col_pi_nottax_amt);
                }

            }
        }
    }
}
