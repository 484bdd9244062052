/*
 * Adds amount columns to the monthly purchase, sale and stock analysis grid according to the
 * operator's price rights. The base class handles the list first. The method then builds eleven
 * amount column definitions, reads the operator's price rights from OperGrantService, and appends
 * to the caller's list only the columns those rights allow. ReadAndWrite adds every column and
 * stops there. Otherwise each remaining right adds its own group on its own, so an operator with
 * several rights gets the union of their groups. Because the groups never share a column, no
 * column is added twice.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存分析报表的column
    /// </summary>
    public class RptMonthJXCAnalysisGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs first, so whatever it does to the list happens before these
            // columns exist and does not touch them.
            base.DealColumnsWithOperRights(operId, cols);

            // The service is used only for the price-rights lookup further down.
            OperGrantService service = new OperGrantService();

            // Every definition below has the same shape: right-aligned cells, centered header,
            // "amount" formatter, visible, printable, not sortable and an empty operId. Only
            // field, title, width (80 or 100) and orderIndex differ.
            t_sys_grid_column_setting col_so_amt = new t_sys_grid_column_setting()
            {
                field = "so_amt",
                title = "批发金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // 销售成本
            t_sys_grid_column_setting col_avg_cost_amt = new t_sys_grid_column_setting()
            {
                field = "avg_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = ""
            };

            // 期初成本
            t_sys_grid_column_setting col_init_amt = new t_sys_grid_column_setting()
            {
                field = "init_amt",
                title = "期初成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // The purchase columns here and the untaxed one below are added only under
            // ReadAndWrite or ReadOnly.
            t_sys_grid_column_setting col_pi_amt = new t_sys_grid_column_setting()
            {
                field = "pi_amt",
                title = "采购金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            // This is the only column the Sensibility right unlocks.
            t_sys_grid_column_setting col_pos_amt = new t_sys_grid_column_setting()
            {
                field = "pos_amt",
                title = "pos金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };

            // The cost-adjustment column belongs to the Cost group, together with the other cost
            // and opening-cost columns.
            t_sys_grid_column_setting col_cost_change_amt = new t_sys_grid_column_setting()
            {
                field = "cost_change_amt",
                title = "成本调整金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };
            // This "other amount" column also belongs to the Cost group, unlike the sale-side
            // columns.
            t_sys_grid_column_setting col_oo_amt = new t_sys_grid_column_setting()
            {
                field = "oo_amt",
                title = "其它金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };
            // This column is 100 wide, not 80, like the three cost columns after it.
            t_sys_grid_column_setting col_pi_nottax_amt = new t_sys_grid_column_setting()
            {
                field = "pi_nottax_amt",
                title = "不含税采购金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 37,
                operId = ""
            };


            //调出成本金额
            t_sys_grid_column_setting col_mo_cost_amt = new t_sys_grid_column_setting()
            {
                field = "mo_cost_amt",
                title = "调出成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };

            //调入成本金额
            t_sys_grid_column_setting col_mi_cost_amt = new t_sys_grid_column_setting()
            {
                field = "mi_cost_amt",
                title = "调入成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 39,
                operId = ""
            };

            //其他成本金额
            t_sys_grid_column_setting col_oo_cost_amt = new t_sys_grid_column_setting()
            {
                field = "oo_cost_amt",
                title = "其他成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = ""
            };

            // Each right is checked with Contains, so the order of the returned list does not
            // matter. If no right matches, the list keeps only what the base call left.
            List<PriceGrantType> priceRightsList = service.GetPriceRights(operId);

            //含有读写权限
            if (priceRightsList.Contains(PriceGrantType.ReadAndWrite))
            {
                // The append order here differs from the orderIndex values, for example so_amt is
                // 21 and init_amt is 16.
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
                // Returning here keeps the later per-right checks from appending the same column
                // objects a second time.
                return;
            }
            //含有敏感信息权限
            if (priceRightsList.Contains(PriceGrantType.Sensibility))
            {
                // An operator with only Sensibility sees only the POS amount among these columns.
                cols.Add(col_pos_amt);
            }
            //含有成本权限
            if (priceRightsList.Contains(PriceGrantType.Cost))
            {
                // The Cost right unlocks seven columns: other amount, cost adjustment, sales cost,
                // transfer-out, transfer-in and other cost, plus opening cost.
                cols.Add(col_oo_amt);
                cols.Add(col_cost_change_amt);
                cols.Add(col_avg_cost_amt);
                cols.Add(col_mo_cost_amt);
                cols.Add(col_mi_cost_amt);
                cols.Add(col_oo_cost_amt);
                cols.Add(col_init_amt);
            }
            // The SalePrice right adds only the wholesale amount.
            if (priceRightsList.Contains(PriceGrantType.SalePrice))
            {
                // so_amt is the only column tied to SalePrice.
                cols.Add(col_so_amt);
            }
            // The ReadOnly right unlocks the purchase amounts with and without tax. Together with
            // the other groups, this makes up all eleven columns without overlap.
            if (priceRightsList.Contains(PriceGrantType.ReadOnly))
            {
                // Both purchase columns are added together, so one cannot appear without the
                // other.
                cols.Add(col_pi_amt);
                cols.Add(col_pi_nottax_amt);
            }
        }
    }
}
