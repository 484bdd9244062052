/*
 * Adds price-sensitive columns to the branch profit report grid: outgoing and incoming amounts
 * with their untaxed forms, tax, outgoing margin and margin rate. All seven definitions are built
 * first, then the operator's price rights from OperGrantService decide whether they are appended
 * to the caller's list in place. Operators holding Root or ProfitAfterGoodPrice get all seven;
 * anyone else gets the list back unchanged, so those fields do not appear.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptBranchProfitColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            #region ColumnDefine
           
            // Every column carries flag RptBranchProfit and an empty operId; orderIndex runs 7 to
            // 10 and 12 to 14, skipping 11.
            t_sys_grid_column_setting moAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "mo_amt", title = "调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting moCostprofitCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "mo_costprofit", title = "调出毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            // The rate column uses the percent formatter because mo_costrate is a fraction, such
            // as 0.4 for 40%.
            t_sys_grid_column_setting moCostRateCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "mo_costrate", title = "调出毛利率", width = 90, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };

            t_sys_grid_column_setting notaxMoAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "notax_mo_amt", title = "不含税调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };

            t_sys_grid_column_setting miAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "mi_amt", title = "调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting notaxMiAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "notax_mi_amt", title = "不含税调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting taxAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchProfit", field = "tax_amt", title = "税额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            #endregion

            // A new OperGrantService is created on every call to look up the rights for operId.
            OperGrantService operGranter = new OperGrantService();
            var prices = operGranter.GetPriceRights(operId);
            // Root returns right after adding, so the second check runs only for operators without
            // Root.
            if (prices.Contains(Domain.Admin.Contract.PriceGrantType.Root))
            {
                // Insertion order here differs from orderIndex, e.g. the margin is added sixth
                // though its orderIndex is 8.
                cols.Add(moAmtCol);
                cols.Add(notaxMoAmtCol);
                cols.Add(miAmtCol);
                cols.Add(notaxMiAmtCol);
                cols.Add(taxAmtCol);
                cols.Add(moCostprofitCol);
                cols.Add(moCostRateCol);
                return;
            }
            // This right grants exactly the same seven columns as Root.
            if (prices.Contains(Domain.Admin.Contract.PriceGrantType.ProfitAfterGoodPrice))
            {
                cols.Add(moAmtCol);
                cols.Add(notaxMoAmtCol);
                cols.Add(miAmtCol);
                cols.Add(notaxMiAmtCol);
                cols.Add(taxAmtCol);
                cols.Add(moCostprofitCol);
                cols.Add(moCostRateCol);
                return;
            }
             
            return;
        }
    }
}
