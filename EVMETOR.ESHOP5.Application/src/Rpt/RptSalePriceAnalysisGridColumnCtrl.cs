/*
 * After the base column handling runs, appends up to five amount and share columns for the grid
 * flagged "RptSalePriceClass" to the caller's list. Which ones it appends depends on the
 * operator's price rights from OperGrantService. NoPriceOper appends all five and returns.
 * Otherwise CostOfSales adds the sale amount and its share, and Gross separately adds the profit
 * amount, profit share and profit rate. Holding both yields all five, and holding neither adds
 * none.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Column controller whose only override is the rights-driven column step below; its columns
    /// carry the "RptSalePriceClass" flag.
    /// </summary>
    public class RptSalePriceAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place; nothing is returned.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the columns below follow whatever the base step leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantServer = new OperGrantService();

            // Each setting is built anew per call with sortable "1". The orderIndex values are 3,
            // 5, 6, 8 and 9, leaving 4 and 7 unused by these columns.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSalePriceClass",
                field = "sale_amt",
                title = "销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = "",
            };

            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSalePriceClass",
                field = "avg_profit_amt",
                title = "毛利额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            // Shares and the profit rate use the "percent" formatter; the two amount columns use
            // "amount".
            t_sys_grid_column_setting sale_amt_rate = new t_sys_grid_column_setting()
            {
                flag = "RptSalePriceClass",
                field = "sale_amt_rate",
                title = "金额占比",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };

            t_sys_grid_column_setting avg_profit_amt_rate = new t_sys_grid_column_setting()
            {
                flag = "RptSalePriceClass",
                field = "avg_profit_amt_rate",
                title = "毛利占比",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = "",
            };

            t_sys_grid_column_setting profit_rate = new t_sys_grid_column_setting()
            {
                flag = "RptSalePriceClass",
                field = "profit_rate",
                title = "毛利率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = "",
            };

            // Rights are fetched only after all five columns are built.
            List<PriceGrantType> operPower = grantServer.GetPriceRights(operId);

            // The return stops the later checks from appending the same instances a second time
            // when CostOfSales or Gross is also held.
            if (operPower.Contains(PriceGrantType.NoPriceOper))
            {
                cols.Add(sale_amt);
                cols.Add(avg_profit_amt);
                cols.Add(sale_amt_rate);
                cols.Add(avg_profit_amt_rate);
                cols.Add(profit_rate);
                return;
            }

            // The append order differs between branches while orderIndex stays fixed. Here, with
            // both rights, sale_amt_rate lands before avg_profit_amt, whereas the NoPriceOper
            // branch puts avg_profit_amt second.
            if (operPower.Contains(PriceGrantType.CostOfSales))
            {
                cols.Add(sale_amt);
                cols.Add(sale_amt_rate);
            }
            // This check is independent of the one above; Gross alone adds avg_profit_amt,
            // avg_profit_amt_rate and profit_rate only.
            if (operPower.Contains(PriceGrantType.Gross))
            {
                cols.Add(avg_profit_amt);
                cols.Add(avg_profit_amt_rate);
                cols.Add(profit_rate);
            }
        }
    }
}
