/*
 * Adds the comparison reports' amount and profit columns to the grid column list according to the
 * operator's price rights. After the base handling, eight column settings are built with fixed
 * titles, widths, formatters and order positions. Which of them get appended depends on the
 * PriceGrantType values returned for the operator. Every added column copies its flag from the
 * first existing column.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Runs the base handling first, then appends columns. cols must still hold at least one
        /// entry afterwards, because every new column reads cols[0].flag.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService grantService = new OperGrantService();

            // Order positions run 5–7 for amounts and 10–14 for profits and ratios. The two ratio
            // columns use the percent formatter.
            t_sys_grid_column_setting sameMonth_amt_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sameMonth_amt", title = "去年本月销售", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting prevMonth_amt_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "prevMonth_amt", title = "上月销售", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting thisMonth_amt_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "thisMonth_amt", title = "本月销售", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting sameMonth_profitamt_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sameMonth_profitamt", title = "去年本月毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting prevMonth_profitamt_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "prevMonth_profitamt", title = "上月毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting thisMonth_profitamt_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "thisMonth_profitamt", title = "本月毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting samemonth_parat_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "samemonth_parat", title = "毛利同比", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting thismonth_parat_col = new t_sys_grid_column_setting { flag = cols[0].flag, field = "thismonth_parat", title = "毛利环比", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };

            List<PriceGrantType> priceGrants = grantService.GetPriceRights(operId);
            // Do grants all eight columns. The return keeps the later check from adding the profit
            // columns a second time.
            if (priceGrants.Contains(PriceGrantType.Do))
            {
                cols.Add(sameMonth_amt_col);
                cols.Add(prevMonth_amt_col);
                cols.Add(thisMonth_amt_col);
                cols.Add(sameMonth_profitamt_col);
                cols.Add(prevMonth_profitamt_col);
                cols.Add(thisMonth_profitamt_col);
                cols.Add(samemonth_parat_col);
                cols.Add(thismonth_parat_col);
                return;
            }
            else if (priceGrants.Contains(PriceGrantType.SaleHide))
            {
                cols.Add(sameMonth_amt_col);
                cols.Add(prevMonth_amt_col);
                cols.Add(thisMonth_amt_col);
            }

            // HideSaleProfit adds the three profit columns and both profit ratio columns.
            if (priceGrants.Contains(PriceGrantType.HideSaleProfit))
            {
                cols.Add(sameMonth_profitamt_col);
                cols.Add(prevMonth_profitamt_col);
                cols.Add(thisMonth_profitamt_col);
                cols.Add(samemonth_parat_col);
                cols.Add(thismonth_parat_col);
            }
        }
    }

}
