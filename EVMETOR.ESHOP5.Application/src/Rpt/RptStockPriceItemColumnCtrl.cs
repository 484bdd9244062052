/*
 * Adds the stock cost-amount and sale-amount columns to a report grid according to the operator's
 * price rights, after the base class has processed the configured columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockPriceItemColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols must hold at least one column, because the new columns copy cols[0].flag to join
        /// the same grid. COST adds both columns and returns at once. Otherwise SUPPLY adds
        /// cost_amt and SALE adds sale_amt, each checked on its own. For example, SUPPLY with SALE
        /// gives both, SALE alone gives only sale_amt, and neither right gives no extra column.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            //添加同步的字段

            var stockPriceColCst = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "cost_amt",
                title = "库存成本金额",
                width = 110,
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
                operId = ""
            };
            var stockPriceColSaleAmt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "库存售价金额",
                width = 110,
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
                operId = ""
            };

            // Price rights are looked up for operId on every call through a new service instance.
            OperGrantService grantService = new OperGrantService();
            var priceRights = grantService.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.COST))
            {
                cols.Add(stockPriceColCst);
                cols.Add(stockPriceColSaleAmt);
                return;
            }
            else if (priceRights.Contains(PriceGrantType.SUPPLY))
            {
                cols.Add(stockPriceColCst);
            }
            if (priceRights.Contains(PriceGrantType.SALE))
            {
                cols.Add(stockPriceColSaleAmt);
            }
        }

    }
}
