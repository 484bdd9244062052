/*
 * Adds the price columns of the daily item profit grid according to the operator's price rights.
 * The base class handles the other columns first. Three column definitions are then built and
 * appended to the caller's list, depending on which rights GetPriceRights returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDayProfitAnalysisItemGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the price columns are appended after whatever it
            // leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantService = new OperGrantService();
            // All three columns share the flag RptDayProfitAnalysisItem and take order positions
            // 17, 18 and 19.
            var colAvgSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptDayProfitAnalysisItem",
                field = "avg_sale_price",
                title = "售价",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            var colAvgPrice = new t_sys_grid_column_setting()
            {
                flag = "RptDayProfitAnalysisItem",
                field = "price",
                title = "进价",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            var colSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptDayProfitAnalysisItem",
                field = "sale_price",
                title = "档案售价",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            List<PriceGrantType> priceGrants = operGrantService.GetPriceRights(operId);
            // AvgSalePrice adds all three columns and returns at once. Without that return, an
            // operator also holding SalePrice or AvgPrice would get the same columns added twice.
            if (priceGrants.Contains(PriceGrantType.AvgSalePrice))
            {
                cols.Add(colAvgSalePrice);
                cols.Add(colAvgPrice);
                cols.Add(colSalePrice);
                return;
            }
            // Otherwise the rights combine: SalePrice adds avg_sale_price and sale_price, AvgPrice
            // adds price, both together add all three, and neither adds none.
            if (priceGrants.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(colAvgSalePrice);
                cols.Add(colSalePrice);
            }
            if (priceGrants.Contains(PriceGrantType.AvgPrice))
            {
                cols.Add(colAvgPrice);
            }
        }
    }
}
