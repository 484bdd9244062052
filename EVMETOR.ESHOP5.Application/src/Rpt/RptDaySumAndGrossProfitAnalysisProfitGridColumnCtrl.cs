/*
 * Adds the money columns of the daily sales and gross profit grid according to the operator's
 * price rights, after the base class has handled the common columns. Twelve column settings are
 * built up front, and each field matches an alias of the report query. ALL adds all twelve and
 * returns. OnlyCost and Profit each add their own subset, so an operator holding both gets all
 * twelve, and one holding neither gets none of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisProfitGridColumnCtrl : BaseGridColumnCtrl
    {

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            // Created on each call to read the price rights for operId.
            OperGrantService grantDomainService = new OperGrantService();
            // Order indexes 3 to 14 run through the total, retail and wholesale groups. Rate
            // columns use the percent formatter and the rest use amount. All twelve carry the same
            // flag and an empty operId.
            t_sys_grid_column_setting total_amt = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "total_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "avg_cost_amt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "avg_profit_amt", title = "销售毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting avg_rate = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "avg_rate", title = "销售毛利率", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "sale_amt", title = "零售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting sale_cost = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "sale_cost", title = "零售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting sale_profit = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "sale_profit", title = "零售毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting sale_rate = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "sale_rate", title = "零售毛利率", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "so_amt", title = "批发金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting so_cost = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "so_cost", title = "批发成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting so_profit = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "so_profit", title = "批发毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting so_rate = new t_sys_grid_column_setting { flag = "RptDaySumAndGrossProfitAnalysisProfit", field = "so_rate", title = "批发毛利率", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };

            // The list can hold several rights, so the checks below are independent apart from the
            // early return for ALL.
            List<PriceGrantType> priceRights = grantDomainService.GetPriceRights(operId);
            // Adds the twelve in index order and returns early, so the later checks cannot add
            // duplicates.
            if (priceRights.Contains(PriceGrantType.ALL))
            {
                cols.Add(total_amt);
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(avg_rate);
                cols.Add(sale_amt);
                cols.Add(sale_cost);
                cols.Add(sale_profit);
                cols.Add(sale_rate);
                cols.Add(so_amt);
                cols.Add(so_cost);
                cols.Add(so_profit);
                cols.Add(so_rate);
                return;
            }

            // Adds only the three amount columns: total, retail and wholesale.
            if (priceRights.Contains(PriceGrantType.OnlyCost))
            {
                cols.Add(total_amt);
                cols.Add(sale_amt);
                cols.Add(so_amt);
            }

            // Adds the cost, profit and rate columns of each group, nine in all. Together with
            // OnlyCost this gives the same twelve as ALL, appended in a different list order with
            // unchanged orderIndex values.
            if (priceRights.Contains(PriceGrantType.Profit))
            {
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(avg_rate);
                cols.Add(sale_cost);
                cols.Add(sale_profit);
                cols.Add(sale_rate);
                cols.Add(so_cost);
                cols.Add(so_profit);
                cols.Add(so_rate);
            }
        }

    }
}
