/*
 * Adds the amount columns of the grouped receipt profit grid according to the operator's price
 * rights, after the base class has handled the given column list. Seven column settings are built
 * up front with orderIndex 5 to 11 and sorting off. They are then appended to cols by right, and
 * the shared list is changed in place.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisPosSumGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the amount columns are appended after whatever it
            // leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService srv = new OperGrantService();
            // Each setting carries this grid's flag, an empty operId and sortable "0"; field names
            // equal the query's column aliases and the DTO properties.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "sale_amt", title = "销售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting cost_amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "cost_amt", title = "成本额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting profit_Amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "profit_Amt", title = "毛利额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting lq_amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "lq_amt", title = "礼券付款金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting vip_amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "vip_amt", title = "积分付款金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting nolq_sale_amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "nolq_sale_amt", title = "扣除礼券积分后销售额", width = 130, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting nolq_profit_Amt = new t_sys_grid_column_setting { flag = "RptProfitAnalysisPosSum", field = "nolq_profit_Amt", title = "扣除礼券积分后毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var priceRight = srv.GetPriceRights(operId);
            // The Sale right adds all seven and returns at once. Otherwise the Cost right adds
            // sales, SHP, VIP and net sales, and the Profit right adds cost, profit and net
            // profit. With none of the three, no amount column is added; with Cost and Profit, all
            // seven are added, in the list order sale, lq, vip, nolq_sale, cost, profit,
            // nolq_profit.
            if (priceRight.Contains(PriceGrantType.Sale))
            {
                cols.Add(sale_amt);
                cols.Add(cost_amt);
                cols.Add(profit_Amt);
                cols.Add(lq_amt);
                cols.Add(vip_amt);
                cols.Add(nolq_sale_amt);
                cols.Add(nolq_profit_Amt);
                // Returning here keeps the Profit check below from adding cost, profit and net
                // profit a second time.
                return;
            }
            else if (priceRight.Contains(PriceGrantType.Cost))
            {
                cols.Add(sale_amt);
                cols.Add(lq_amt);
                cols.Add(vip_amt);
                cols.Add(nolq_sale_amt);
            }
            // Not chained to the branches above, so it applies both alone and together with the
            // Cost right.
            if (priceRight.Contains(PriceGrantType.Profit))
            {
                cols.Add(cost_amt);
                cols.Add(profit_Amt);
                cols.Add(nolq_profit_Amt);
            }


        }
    }
}
