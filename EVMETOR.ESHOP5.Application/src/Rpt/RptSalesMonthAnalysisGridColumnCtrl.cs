/*
 * Extends a report grid's column list with monthly sales-amount and gross-profit columns according
 * to the operator's price rights. DealColumnsWithOperRights lets the base class process the list
 * first, then builds twelve amount columns (amt_1 to amt_12) and twelve profit columns (prof_1 to
 * prof_12) under one grid flag. It asks OperGrantService for the operator's PriceGrantType rights
 * and appends the groups those rights allow. Columns are added to the caller's list in place, and
 * an operator holding none of the three checked rights gets none of them.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Holds no state; all work happens per call in DealColumnsWithOperRights.
    /// </summary>
    public class RptSalesMonthAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place and returns nothing, so callers see the new columns through the
        /// same list they passed in.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs first, while the monthly columns are not yet in the list, so it
            // applies only to the columns already present.
            base.DealColumnsWithOperRights(operId, cols);

            // A new grant service is created on each call and used only to read price rights for
            // operId.
            OperGrantService grantService = new OperGrantService();

            // Each amount column is right-aligned with a centred header, uses the amount
            // formatter, is not sortable, is shown and printable, and has an empty operId.
            // orderIndex runs from 2 for January to 13 for December, keeping the months in
            // calendar order.
            t_sys_grid_column_setting colAmt1 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_1", title = "1月售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 2, operId = "" };
            // Same settings as January except field, title, width and orderIndex; the same holds
            // for every later month.
            t_sys_grid_column_setting colAmt2 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_2", title = "2月售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting colAmt3 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_3", title = "3月售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            t_sys_grid_column_setting colAmt4 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_4", title = "4月售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting colAmt5 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_5", title = "5月售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting colAmt6 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_6", title = "6月售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting colAmt7 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_7", title = "7月售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting colAmt8 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_8", title = "8月售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting colAmt9 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_9", title = "9月售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting colAmt10 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_10", title = "10月售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting colAmt11 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_11", title = "11月售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            // The twelve amount columns are separate objects with no shared template, so changing
            // a setting for all months means editing each initializer.
            t_sys_grid_column_setting colAmt12 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "amt_12", title = "12月售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };

            // Profit columns use orderIndex 33 for January through 44 for December, leaving 14 to
            // 32 between the amount and profit groups; otherwise they share the amount columns'
            // settings.
            t_sys_grid_column_setting colProf1 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_1", title = "1月毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 33, operId = "" };
            t_sys_grid_column_setting colProf2 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_2", title = "2月毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };
            t_sys_grid_column_setting colProf3 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_3", title = "3月毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 35, operId = "" };
            t_sys_grid_column_setting colProf4 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_4", title = "4月毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 36, operId = "" };
            t_sys_grid_column_setting colProf5 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_5", title = "5月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 37, operId = "" };
            t_sys_grid_column_setting colProf6 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_6", title = "6月毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "" };
            t_sys_grid_column_setting colProf7 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_7", title = "7月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "" };
            t_sys_grid_column_setting colProf8 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_8", title = "8月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 40, operId = "" };
            t_sys_grid_column_setting colProf9 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_9", title = "9月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 41, operId = "" };
            t_sys_grid_column_setting colProf10 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_10", title = "10月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 42, operId = "" };
            t_sys_grid_column_setting colProf11 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_11", title = "11月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 43, operId = "" };
            // All 24 objects are built on every call, even when the rights then add none of them.
            t_sys_grid_column_setting colProf12 = new t_sys_grid_column_setting { flag = "RptSalesMonthAnalysisBranch", field = "prof_12", title = "12月毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 44, operId = "" };

            // Rights are read once and checked against three values: the combined sales-and-profit
            // right, the sales right and the profit right.
            List<PriceGrantType> priceGrantTpes = grantService.GetPriceRights(operId);
            //售额、毛利
            if (priceGrantTpes.Contains(PriceGrantType.售额毛利))
            {
                // The combined right adds all twelve amount columns and then all twelve profit
                // columns, whether or not the separate rights are also present.
                cols.Add(colAmt1);
                cols.Add(colAmt2);
                cols.Add(colAmt3);
                cols.Add(colAmt4);
                cols.Add(colAmt5);
                cols.Add(colAmt6);
                cols.Add(colAmt7);
                cols.Add(colAmt8);
                cols.Add(colAmt9);
                cols.Add(colAmt10);
                cols.Add(colAmt11);
                cols.Add(colAmt12);

                // Profit columns follow the amount columns in list order; display order comes from
                // orderIndex, which is set separately.
                cols.Add(colProf1);
                cols.Add(colProf2);
                cols.Add(colProf3);
                cols.Add(colProf4);
                cols.Add(colProf5);
                cols.Add(colProf6);
                cols.Add(colProf7);
                cols.Add(colProf8);
                cols.Add(colProf9);
                cols.Add(colProf10);
                cols.Add(colProf11);
                cols.Add(colProf12);
            }
            else
            {
                //售额
                if (priceGrantTpes.Contains(PriceGrantType.售额))
                {
                    // Without the combined right, each separate right is checked on its own:
                    // holding both still adds all 24 columns, and holding one adds only its
                    // twelve.
                    cols.Add(colAmt1);
                    cols.Add(colAmt2);
                    cols.Add(colAmt3);
                    cols.Add(colAmt4);
                    cols.Add(colAmt5);
                    cols.Add(colAmt6);
                    cols.Add(colAmt7);
                    cols.Add(colAmt8);
                    cols.Add(colAmt9);
                    cols.Add(colAmt10);
                    cols.Add(colAmt11);
                    cols.Add(colAmt12);
                }
                //毛利
                if (priceGrantTpes.Contains(PriceGrantType.毛利))
                {
                    // Whatever branch runs, each column is appended at most once per call, and any
                    // amount columns come before any profit columns in the list.
                    cols.Add(colProf1);
                    cols.Add(colProf2);
                    cols.Add(colProf3);
                    cols.Add(colProf4);
                    cols.Add(colProf5);
                    cols.Add(colProf6);
                    cols.Add(colProf7);
                    cols.Add(colProf8);
                    cols.Add(colProf9);
                    cols.Add(colProf10);
                    cols.Add(colProf11);
                    cols.Add(colProf12);
                }
            }
        }
    }
}
