/*
 * Appends per-day sales-amount and gross-profit columns to the grid column list of a daily sales
 * analysis report. Which columns it adds depends on the price rights that OperGrantService reports
 * for the operator. The single override first lets BaseGridColumnCtrl handle the list. It then
 * builds 64 t_sys_grid_column_setting objects: one amount column for each day 1 to 31 plus a month
 * total, and the same for profit. ReadAndEdit adds both groups and stops; otherwise Hidden adds
 * the amount group and Cost adds the profit group. The caller's list is changed in place and
 * nothing is returned.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report-specific column control: it overrides only the rights-based step, so every other
    /// member it exposes comes from BaseGridColumnCtrl.
    /// </summary>
    public class RptSalesDayAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place by appending columns after the base handling, and the caller sees
        /// the result through the same list reference. cols must not be null, since each Add call
        /// on a null list throws. operId goes to both the base method and GetPriceRights, but the
        /// column objects built here carry an empty operId of their own, not this one. With no
        /// matching grant type, cols leaves this method exactly as the base call left it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before any report column is built. Whatever the base method does to cols
            // happens first and never sees the 64 columns appended below. Moving this call after
            // the Add blocks would change what the base step works on.
            base.DealColumnsWithOperRights(operId, cols);
            // A new service object is created on every call. Its only use is the single
            // GetPriceRights lookup below.
            var operGrantService = new OperGrantService();

            #region 20150508 调整于“供应链平台2015”
            //售额
            var amt_1 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_1", title = "1日售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 2, operId = "" };
            // Widths are literal per-column values of 90, 100, 110 or 120 with no formula behind
            // them; amt_1 is 100 and amt_2 is 120. Editing one width therefore shifts no other
            // column.
            var amt_2 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_2", title = "2日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            var amt_3 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_3", title = "3日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            var amt_4 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_4", title = "4日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            var amt_5 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_5", title = "5日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            var amt_6 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_6", title = "6日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            // orderIndex for the amount columns is the day plus one: day 1 gets 2, day 7 gets 8
            // here, and day 31 gets 32. This method uses no index of 1 or below.
            var amt_7 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_7", title = "7日售额", width = 90 , align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            var amt_8 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_8", title = "8日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var amt_9 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_9", title = "9日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            var amt_10 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_10", title = "10日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var amt_11 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_11", title = "11日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            var amt_12 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_12", title = "12日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            var amt_13 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_13", title = "13日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            var amt_14 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_14", title = "14日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            var amt_15 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_15", title = "15日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            var amt_16 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_16", title = "16日售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var amt_17 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_17", title = "17日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var amt_18 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_18", title = "18日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            var amt_19 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_19", title = "19日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var amt_20 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_20", title = "20日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var amt_21 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_21", title = "21日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            var amt_22 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_22", title = "22日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            var amt_23 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_23", title = "23日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            var amt_24 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_24", title = "24日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            var amt_25 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_25", title = "25日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            var amt_26 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_26", title = "26日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "" };
            var amt_27 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_27", title = "27日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "" };
            var amt_28 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_28", title = "28日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 29, operId = "" };
            var amt_29 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_29", title = "29日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 30, operId = "" };
            var amt_30 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_30", title = "30日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 31, operId = "" };
            // Day 31 is built, and later added, for every operator with amount rights regardless
            // of month length. No date is consulted anywhere in this method, so shorter months
            // still get columns for days 29 to 31.
            var amt_31 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "amt_31", title = "31日售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "" };
            // Month total for sales, read from field month_sum_amt. Its orderIndex is 32, the same
            // value as amt_31, so orderIndex alone does not separate the two. In every Add
            // sequence it follows amt_31.
            var amt_sum = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "month_sum_amt", title = "月售额合计", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "" };

            //毛利
            var prof_1 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_1", title = "1日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 33, operId = "" };
            // prof_2 is 120 wide like prof_1, while prof_3 drops to 90. Profit widths follow their
            // own per-column values and do not copy the amount width for the same day; amt_3, for
            // example, is 120.
            var prof_2 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_2", title = "2日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };
            var prof_3 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_3", title = "3日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 35, operId = "" };
            var prof_4 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_4", title = "4日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 36, operId = "" };
            var prof_5 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_5", title = "5日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 37, operId = "" };
            var prof_6 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_6", title = "6日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "" };
            var prof_7 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_7", title = "7日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "" };
            var prof_8 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_8", title = "8日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 40, operId = "" };
            var prof_9 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_9", title = "9日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 41, operId = "" };
            var prof_10 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_10", title = "10日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 42, operId = "" };
            var prof_11 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_11", title = "11日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 43, operId = "" };
            var prof_12 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_12", title = "12日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 44, operId = "" };
            var prof_13 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_13", title = "13日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 45, operId = "" };
            var prof_14 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_14", title = "14日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 46, operId = "" };
            var prof_15 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_15", title = "15日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 47, operId = "" };
            var prof_16 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_16", title = "16日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 48, operId = "" };
            var prof_17 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_17", title = "17日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 49, operId = "" };
            var prof_18 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_18", title = "18日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 50, operId = "" };
            var prof_19 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_19", title = "19日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 51, operId = "" };
            var prof_20 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_20", title = "20日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 52, operId = "" };
            var prof_21 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_21", title = "21日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 53, operId = "" };
            var prof_22 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_22", title = "22日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 54, operId = "" };
            var prof_23 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_23", title = "23日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 55, operId = "" };
            var prof_24 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_24", title = "24日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 56, operId = "" };
            var prof_25 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_25", title = "25日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 57, operId = "" };
            var prof_26 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_26", title = "26日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 58, operId = "" };
            var prof_27 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_27", title = "27日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 59, operId = "" };
            var prof_28 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_28", title = "28日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 60, operId = "" };
            var prof_29 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_29", title = "29日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 61, operId = "" };
            var prof_30 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_30", title = "30日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 62, operId = "" };
            // Last daily profit column, at orderIndex 63 (31 plus 32).
            var prof_31 = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "prof_31", title = "31日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 63, operId = "" };
            // Month total for profit, read from field month_sum_prof. It shares orderIndex 63 with
            // prof_31, just as the amount total shares 32 with amt_31. Every branch that adds
            // profits appends it directly after prof_31.
            var prof_sum = new t_sys_grid_column_setting { flag = "RptSalesDayAnalysisBranch", field = "month_sum_prof", title = "月毛利合计", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 63, operId = "" }; 
            #endregion

            // The result is queried with Contains, so it can hold several grant types at once.
            // Each check below reads this one collection, and no further service call is made.
            var type = operGrantService.GetPriceRights(operId);
            // Checked first. Full rights append both the 32 amount columns and the 32 profit
            // columns, amounts first, giving 64 new entries.
            if (type.Contains(PriceGrantType.ReadAndEdit))
            {
                #region 售额列
                // Appended in day order, so each column's list position climbs with its
                // orderIndex, from 2 to 32. They go right after whatever the base call left in
                // cols.
                cols.Add(amt_1);
                cols.Add(amt_2);
                cols.Add(amt_3);
                cols.Add(amt_4);
                cols.Add(amt_5);
                cols.Add(amt_6);
                cols.Add(amt_7);
                cols.Add(amt_8);
                cols.Add(amt_9);
                cols.Add(amt_10);
                cols.Add(amt_11);
                cols.Add(amt_12);
                cols.Add(amt_13);
                cols.Add(amt_14);
                cols.Add(amt_15);
                cols.Add(amt_16);
                cols.Add(amt_17);
                cols.Add(amt_18);
                cols.Add(amt_19);
                cols.Add(amt_20);
                cols.Add(amt_21);
                cols.Add(amt_22);
                cols.Add(amt_23);
                cols.Add(amt_24);
                cols.Add(amt_25);
                cols.Add(amt_26);
                cols.Add(amt_27);
                cols.Add(amt_28);
                cols.Add(amt_29);
                cols.Add(amt_30);
                cols.Add(amt_31);
                // The total comes last in the amount group, after amt_31.
                cols.Add(amt_sum);
                #endregion

                #region 毛利
                // Profit columns follow the whole amount group, so in this branch list order
                // matches orderIndex order from 2 to 63.
                cols.Add(prof_1);
                cols.Add(prof_2);
                cols.Add(prof_3);
                cols.Add(prof_4);
                cols.Add(prof_5);
                cols.Add(prof_6);
                cols.Add(prof_7);
                cols.Add(prof_8);
                cols.Add(prof_9);
                cols.Add(prof_10);
                cols.Add(prof_11);
                cols.Add(prof_12);
                cols.Add(prof_13);
                cols.Add(prof_14);
                cols.Add(prof_15);
                cols.Add(prof_16);
                cols.Add(prof_17);
                cols.Add(prof_18);
                cols.Add(prof_19);
                cols.Add(prof_20);
                cols.Add(prof_21);
                cols.Add(prof_22);
                cols.Add(prof_23);
                cols.Add(prof_24);
                cols.Add(prof_25);
                cols.Add(prof_26);
                cols.Add(prof_27);
                cols.Add(prof_28);
                cols.Add(prof_29);
                cols.Add(prof_30);
                cols.Add(prof_31);
                // Last column of the full-rights set. After it, cols holds the base entries plus
                // exactly 64 new ones.
                cols.Add(prof_sum);
                #endregion
                // The early return keeps ReadAndEdit exclusive. If the same collection also held
                // Hidden or Cost, falling through would append the same column objects a second
                // time, doubling the amount or profit columns in cols.
                return;
            }

            // Reached only without ReadAndEdit. This check and the Cost check below are
            // independent ifs, not an else chain. An operator holding both Hidden and Cost
            // therefore gets both groups: the same 64 columns as full rights, in the same order.
            if (type.Contains(PriceGrantType.Hidden))
            {
                #region 售额列
                // Under the Hidden grant type the amount group is added, with hidden still "0" on
                // each column. This branch never adds profit columns.
                cols.Add(amt_1);
                cols.Add(amt_2);
                cols.Add(amt_3);
                cols.Add(amt_4);
                cols.Add(amt_5);
                cols.Add(amt_6);
                cols.Add(amt_7);
                cols.Add(amt_8);
                cols.Add(amt_9);
                cols.Add(amt_10);
                cols.Add(amt_11);
                cols.Add(amt_12);
                cols.Add(amt_13);
                cols.Add(amt_14);
                cols.Add(amt_15);
                cols.Add(amt_16);
                cols.Add(amt_17);
                cols.Add(amt_18);
                cols.Add(amt_19);
                cols.Add(amt_20);
                cols.Add(amt_21);
                cols.Add(amt_22);
                cols.Add(amt_23);
                cols.Add(amt_24);
                cols.Add(amt_25);
                cols.Add(amt_26);
                cols.Add(amt_27);
                cols.Add(amt_28);
                cols.Add(amt_29);
                cols.Add(amt_30);
                cols.Add(amt_31);
                // The amount total closes this group, as in the full-rights branch.
                cols.Add(amt_sum);
                #endregion
            }

            // Runs whether or not the Hidden branch ran. Hidden only yields 32 amount columns.
            // Cost only yields 32 profit columns starting at orderIndex 33, with no amount columns
            // before them. Hidden and Cost together yield 64. Neither leaves cols as the base call
            // left it, and the 64 objects built above go unused.
            if (type.Contains(PriceGrantType.Cost))
            {
                #region 毛利
                // Profit columns are appended after any amount columns the Hidden branch just
                // added, which keeps profits behind amounts in the list.
                cols.Add(prof_1);
                cols.Add(prof_2);
                cols.Add(prof_3);
                cols.Add(prof_4);
                cols.Add(prof_5);
                cols.Add(prof_6);
                cols.Add(prof_7);
                cols.Add(prof_8);
                cols.Add(prof_9);
                cols.Add(prof_10);
                cols.Add(prof_11);
                cols.Add(prof_12);
                cols.Add(prof_13);
                cols.Add(prof_14);
                cols.Add(prof_15);
                cols.Add(prof_16);
                cols.Add(prof_17);
                cols.Add(prof_18);
                cols.Add(prof_19);
                cols.Add(prof_20);
                cols.Add(prof_21);
                cols.Add(prof_22);
                cols.Add(prof_23);
                cols.Add(prof_24);
                cols.Add(prof_25);
                cols.Add(prof_26);
                cols.Add(prof_27);
                cols.Add(prof_28);
                cols.Add(prof_29);
                cols.Add(prof_30);
                cols.Add(prof_31);
                // The profit total is the last entry this method can append; nothing after it
                // touches cols.
                cols.Add(prof_sum);
                #endregion
            }
        }
    }
}
