/*
 * After the base column handling runs, appends up to six price-related column definitions for the
 * "RptNewItemSaleSummary" grid to the caller's list. Which ones it appends depends on the price
 * rights OperGrantService returns for the operator. Holding NoPriceOper appends all six and stops.
 * Otherwise CostOfSales and Gross are tested separately: CostOfSales brings the retail price,
 * average price and sale amount columns, and Gross brings the cost, profit and profit rate
 * columns. Holding both therefore also yields all six, and holding neither adds nothing.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Column controller whose only override is the rights-driven column step below.
    /// </summary>
    public class RptNewItemSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place and returns nothing, so the caller sees the added columns through
        /// its own list reference.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base step runs first, so the columns added here land after whatever it leaves in
            // cols.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantServer = new OperGrantService();

            // Each setting is created fresh on every call, with orderIndex 3 to 8 across the six
            // and an empty operId, so no instance is shared between calls or operators.
            t_sys_grid_column_setting saleMoney = new t_sys_grid_column_setting()
            {
                flag = "RptNewItemSaleSummary",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = "",
            };

            t_sys_grid_column_setting saleMoneyAvg = new t_sys_grid_column_setting()
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_sale_price",
                title = "平均售价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = "",
            };

            t_sys_grid_column_setting sumSaleMoney = new t_sys_grid_column_setting()
            {
                flag = "RptNewItemSaleSummary",
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            t_sys_grid_column_setting sumReposCostMoney = new t_sys_grid_column_setting()
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };

            t_sys_grid_column_setting gross = new t_sys_grid_column_setting()
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };

            // This is the only column here formatted as "percent"; the other five use "amount".
            t_sys_grid_column_setting grossRate = new t_sys_grid_column_setting()
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_rate",
                title = "毛利率",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = "",
            };

            // Rights are read only after all six columns are built, so the objects exist even when
            // none of them end up added.
            List<PriceGrantType> operPower = grantServer.GetPriceRights(operId);

            // The return stops the CostOfSales and Gross checks from running, which would
            // otherwise append the same instances a second time when those rights are also held.
            if (operPower.Contains(PriceGrantType.NoPriceOper))
            {
                cols.Add(saleMoney);
                cols.Add(saleMoneyAvg);
                cols.Add(sumSaleMoney);
                cols.Add(sumReposCostMoney);
                cols.Add(gross);
                cols.Add(grossRate);
                return;
            }

            // These two checks are not exclusive. For example, CostOfSales alone adds sale_price,
            // avg_sale_price and so_amt and nothing else.
            if (operPower.Contains(PriceGrantType.CostOfSales))
            {
                cols.Add(saleMoney);
                cols.Add(saleMoneyAvg);
                cols.Add(sumSaleMoney);
            }

            // With Gross alone, only avg_cost_amt, avg_profit_amt and avg_rate are added, in that
            // order.
            if (operPower.Contains(PriceGrantType.Gross))
            {
                cols.Add(sumReposCostMoney);
                cols.Add(gross);
                cols.Add(grossRate);
            }
        }
    }
}
