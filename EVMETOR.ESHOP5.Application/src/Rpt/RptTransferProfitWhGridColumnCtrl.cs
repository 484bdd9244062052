/*
 * Adds the original-price, sale and profit amount columns to the transfer profit grid for
 * operators holding cost or sale price rights, after the base class has handled the configured
 * columns.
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
    public class RptTransferProfitWhGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols must be non-empty, because every new column copies cols[0].flag to belong to the
        /// same grid. Both branches add the same three columns in the same order, so COST, SALE or
        /// both give all three. An operator with neither right gets none, and SUPPLY alone is not
        /// enough.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // The three columns share every setting except field, title, width (79, 79, 86) and
            // orderIndex (5, 6, 7).
            var sourceAmtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "source_amt",
                title = "原价金额",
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
                operId = ""
            };
            var saleAmtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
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
                orderIndex = 6,
                operId = ""
            };
            var profitAmtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "让利金额",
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
                orderIndex = 7,
                operId = ""
            };

            // Price rights are fetched for operId on every call through a new OperGrantService.
            OperGrantService grantService = new OperGrantService();
            var priceRights = grantService.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.COST))
            {
                cols.Add(sourceAmtCol);
                cols.Add(saleAmtCol);
                cols.Add(profitAmtCol);
            }
            else if (priceRights.Contains(PriceGrantType.SALE))
            {
                cols.Add(sourceAmtCol);
                cols.Add(saleAmtCol);
                cols.Add(profitAmtCol);
            }
        }
    }
}
