/*
 * Adds the stock amount column to the per-item stock summary grid only for operators whose price
 * rights include ALL or COSTPRICE. The base class handles the list first; the added setting uses
 * the "amount" formatter with orderIndex 9 under this report's flag.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM {
    public class RptTryStockQueryItemStockSummaryGridColumnCtrl : BaseGridColumnCtrl {
        /// <summary>
        /// Works on the caller's list in place; operators without either right get no stock_amt
        /// column.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {
            base.DealColumnsWithOperRights(operId, cols);
            t_sys_grid_column_setting stockamt = new t_sys_grid_column_setting() {
                flag = "RptTryStockQueryItemStockSummary",
                field = "stock_amt",
                title = "库存金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            OperGrantService grantService = new OperGrantService();
            List<PriceGrantType> grantTypes = grantService.GetPriceRights(operId);
            if(grantTypes.Contains(PriceGrantType.ALL)) {
                cols.Add(stockamt);
            } else {
                // Reached only without ALL, so the column is never added twice.
                if(grantTypes.Contains(PriceGrantType.COSTPRICE)) {
                    cols.Add(stockamt);
                }
            }
        }
    }
}
