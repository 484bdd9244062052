/*
 * Adds the money-related grid columns to a sales summary report's column list according to the
 * operator's price rights, after the base class has handled the list. The report is identified by
 * the flag of the first column. That flag decides the branch-only, date-profit-only and sale-share
 * extras. The hidden sale_rate column uses the formatSaleRate formatter that the class report maps
 * to a percent format for Excel export.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols must hold at least one entry once the base call returns, because cols[0].flag is
        /// read for templates and checks. HaveAll adds every column and returns, so the later cost
        /// check cannot add them a second time. OnlySaleAmt adds the sale columns and falls
        /// through, so an operator who also holds OnlyCostAmt gets both sets. With neither right,
        /// no money column is added.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService operGrantService = new OperGrantService();

            // Most templates copy the report's flag. The ones fixed to a report name are added
            // only when the first column carries that same flag. amt_rate and avg_cost_amt share
            // orderIndex 4.
            t_sys_grid_column_setting col_so_amt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting col_amt_rate = new t_sys_grid_column_setting { flag = cols[0].flag, field = "amt_rate", title = "金额占比", width = 79, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            t_sys_grid_column_setting col_avg_cost_amt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            t_sys_grid_column_setting col_avg_profit_amt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "avg_profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting col_avg_rate = new t_sys_grid_column_setting { flag = cols[0].flag, field = "avg_rate", title = "毛利率", width = 86, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting col_profitamt = new t_sys_grid_column_setting { flag = "RptSaleSummaryBranch", field = "profitamt", title = "净利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            //新增POS和批发销售金额
            t_sys_grid_column_setting col_pos_amt = new t_sys_grid_column_setting { flag = "RptSaleSummaryDateProfit", field = "pos_amt", title = "POS销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting col_pf_amt = new t_sys_grid_column_setting { flag = "RptSaleSummaryDateProfit", field = "pf_amt", title = "批发销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting col_not_tax_amt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "not_tax_amt", title = "不含税销售金额", width = 200, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting col_not_tax_cost_amt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "not_tax_cost_amt", title = "不含税销售成本", width = 200, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };

            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.HaveAll))
            {
                cols.Add(col_so_amt);
                if (cols[0].flag == "RptSaleSummaryBranch")
                {
                    cols.Add(col_amt_rate);
                }
                cols.Add(col_avg_cost_amt);
                cols.Add(col_avg_profit_amt);
                cols.Add(col_avg_rate);
                if (cols[0].flag == "RptSaleSummaryBranch")
                {
                    cols.Add(col_profitamt);
                }
                if (cols[0].flag == "RptSaleSummaryDateProfit")
                {
                    cols.Add(col_pos_amt);
                    cols.Add(col_pf_amt);
                }
                // Runs before the untaxed columns are added, so their orderIndex 11 and 12 do not
                // count toward the share column's index.
                addColumnSaleRate(cols);

                cols.Add(col_not_tax_amt);
                cols.Add(col_not_tax_cost_amt);
                return;
            }
            else if (priceRights.Contains(PriceGrantType.OnlySaleAmt))
            {
                cols.Add(col_so_amt);
                if (cols[0].flag == "RptSaleSummaryBranch")
                {
                    cols.Add(col_amt_rate);
                }
                addColumnSaleRate(cols);
                if (cols[0].flag == "RptSaleSummaryDateProfit")
                {
                    cols.Add(col_pos_amt);
                    cols.Add(col_pf_amt);
                }
                cols.Add(col_not_tax_amt);
            }

            // Reached after OnlySaleAmt or with no sale right at all; adds cost, profit, rate,
            // branch net profit and untaxed cost.
            if (priceRights.Contains(PriceGrantType.OnlyCostAmt))
            {
                cols.Add(col_avg_cost_amt);
                cols.Add(col_avg_profit_amt);
                cols.Add(col_avg_rate);
                if (cols[0].flag == "RptSaleSummaryBranch")
                {
                    cols.Add(col_profitamt);
                }
                cols.Add(col_not_tax_cost_amt);
            }
        }

        /// <summary>
        /// Only the brand, big-class and class reports get the share column, which is hidden,
        /// unsortable and not printed. Its orderIndex is one past the largest non-null orderIndex
        /// then in cols: indexes up to 12 give 13, and with none above 0 it gets 1.
        /// </summary>
        private void addColumnSaleRate(List<t_sys_grid_column_setting> cols)
        {
            string flag = cols[0].flag;
            if (flag != "RptSaleSummaryBrand" && flag != "RptSaleSummaryBigClass" && flag != "RptSaleSummaryClass")
            {
                return;
            }

            t_sys_grid_column_setting col_sale_rate = new t_sys_grid_column_setting { flag = flag, field = "sale_rate", title = "销售占比", width = 86, align = "right", halign = "center", formatter = "formatSaleRate", editor = "", sortable = "0", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 0, operId = "" };
            int? maxIndex = 0;
            foreach(var item in cols)
            {
                if(item.orderIndex >maxIndex && item.orderIndex!=null && maxIndex!=null)
                {
                    maxIndex = item.orderIndex;
                }
            }
            col_sale_rate.orderIndex = maxIndex + 1;
            cols.Add(col_sale_rate);
        }
    }
}
