/*
 * Extends a report's grid columns with eleven money columns, each added only when the operator's
 * price rights allow it. The base class handles the list first. The operator's price rights are
 * then read once and decide which of the prebuilt column settings are appended to the same list.
 * The cost-price right alone unlocks all eleven. Without it, the retail, average-cost, wholesale
 * and purchase rights each add their own share, and these shares do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCBranchSumAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs the base handling before anything is appended, so the columns added below come
            // after whatever the base leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            var service = new OperGrantService();

            // Variable names do not always match the bound field: col_pi_amt binds so_amt and
            // col_mo binds oo_amt, so go by the field value when tracing which column a right
            // exposes. Each setting carries a fixed orderIndex, which does not follow the order of
            // the Add calls below.
            t_sys_grid_column_setting col_pi_amt = new t_sys_grid_column_setting { field = "so_amt", title = "批发金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            t_sys_grid_column_setting col_cost = new t_sys_grid_column_setting { field = "avg_cost_amt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            t_sys_grid_column_setting col_init_amt = new t_sys_grid_column_setting { field = "init_amt", title = "期初成本金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting col_pi = new t_sys_grid_column_setting { field = "pi_amt", title = "采购金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting col_pos = new t_sys_grid_column_setting { field = "pos_amt", title = "pos金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            t_sys_grid_column_setting col_cost_change = new t_sys_grid_column_setting { field = "cost_change_amt", title = "成本调整金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };
            t_sys_grid_column_setting col_mo = new t_sys_grid_column_setting { field = "oo_amt", title = "其它金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 30, operId = "" };
            t_sys_grid_column_setting col_pi_nottax_amt = new t_sys_grid_column_setting { flag = "RptMonthJXCItemSumAnalysis", field = "pi_nottax_amt", title = "不含税采购金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 37, operId = "" };

            t_sys_grid_column_setting col_mo_cost_amt = new t_sys_grid_column_setting { field = "mo_cost_amt", title = "调出成本金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "" };
            t_sys_grid_column_setting col_mi_cost_amt = new t_sys_grid_column_setting { field = "mi_cost_amt", title = "调入成本金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "" };
            t_sys_grid_column_setting col_oo_cost_amt = new t_sys_grid_column_setting { field = "oo_cost_amt", title = "其他成本金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 40, operId = "" };

            // The list is read once and then tested with Contains for each right. If it holds none
            // of the five rights checked here, no money column is added.
            List<PriceGrantType> rightsList = service.GetPriceRights(operId);
            // CostPrice skips the other checks and adds all eleven settings in one go.
            if (rightsList.Contains(PriceGrantType.CostPrice)) //成本价
            {
                cols.Add(col_pi_amt);
                cols.Add(col_init_amt);
                cols.Add(col_pi);
                cols.Add(col_cost);
                cols.Add(col_mo_cost_amt);
                cols.Add(col_mi_cost_amt);
                cols.Add(col_oo_cost_amt);
                cols.Add(col_pos);
                cols.Add(col_mo);
                cols.Add(col_cost_change);
                cols.Add(col_pi_nottax_amt);
            }
            else
            {
                // The four rights below are tested independently and their column sets do not
                // overlap, so each column is added at most once. Holding all four yields the same
                // eleven columns as CostPrice. RetailPrice plus PurchasePrice, for example, adds
                // pos_amt, pi_amt and pi_nottax_amt.
                if (rightsList.Contains(PriceGrantType.RetailPrice)) //零售价
                {
                    cols.Add(col_pos);
                }

                // The average-cost right unlocks the largest share: seven columns, namely oo_amt,
                // cost_change_amt, avg_cost_amt, mo_cost_amt, mi_cost_amt, oo_cost_amt and
                // init_amt.
                if (rightsList.Contains(PriceGrantType.AvgCostPrice)) //核算价
                {
                    cols.Add(col_mo);
                    cols.Add(col_cost_change);
                    cols.Add(col_cost);
                    cols.Add(col_mo_cost_amt);
                    cols.Add(col_mi_cost_amt);
                    cols.Add(col_oo_cost_amt);
                    cols.Add(col_init_amt);
                }
                if (rightsList.Contains(PriceGrantType.WholesalePrice)) //批发价
                {
                    cols.Add(col_pi_amt);
                }
                if (rightsList.Contains(PriceGrantType.PurchasePrice)) //进价
                {
                    cols.Add(col_pi);
                    cols.Add(col_pi_nottax_amt);
                }
            }
        }
    }
}
