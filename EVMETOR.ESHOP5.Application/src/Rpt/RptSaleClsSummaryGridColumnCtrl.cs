/*
 * After the base column handling runs, appends up to four money and rate columns for the
 * "RptSaleClsSummary" grid to the caller's list. Which ones it appends depends on the operator's
 * price rights from OperGrantService. NoPriceOper appends all four and returns. Otherwise
 * CostOfSales adds only the sale amount column, and Gross separately adds the cost, profit and
 * profit rate columns. Holding both yields all four, and holding neither adds none.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Column controller whose only override is the rights-driven column step below.
    /// </summary>
    public class RptSaleClsSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place; nothing is returned.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the columns below are appended after whatever the base step leaves in
            // cols.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantServer = new OperGrantService();

            // Every setting is built anew on each call, with orderIndex 5 to 8, sortable and
            // checkbox "0", and an empty operId.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleClsSummary",
                field = "sale_amt",
                title = "销售金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleClsSummary",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };

            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleClsSummary",
                field = "avg_profit_amt",
                title = "毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };

            // The rate column is narrower at 90 and uses the "percent" formatter; the three amount
            // columns use 110 and "amount".
            t_sys_grid_column_setting avg_rate = new t_sys_grid_column_setting()
            {
                flag = "RptSaleClsSummary",
                field = "avg_rate",
                title = "毛利率",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = "",
            };

            // Rights are fetched only after all four columns are built.
            List<PriceGrantType> operPower = grantServer.GetPriceRights(operId);

            // The early return keeps the later checks from appending the same instances again when
            // CostOfSales or Gross is also held.
            if (operPower.Contains(PriceGrantType.NoPriceOper))
            {
                cols.Add(sale_amt);
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(avg_rate);
                return;
            }

            // With CostOfSales alone, sale_amt is the only column added.
            if (operPower.Contains(PriceGrantType.CostOfSales))
            {
                cols.Add(sale_amt);
            }
            // This check runs whether or not CostOfSales matched, so with both rights the result
            // is sale_amt followed by the three Gross columns.
            if (operPower.Contains(PriceGrantType.Gross))
            {
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(avg_rate);
            }
        }
    }
}
