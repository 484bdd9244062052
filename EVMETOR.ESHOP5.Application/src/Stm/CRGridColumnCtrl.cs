/*
 * Appends operator-dependent columns to the CRGrid column list after the base rights handling has
 * run. The stock quantity column is added only when the operator has the stock right. The retail
 * price and retail amount columns are added only when the operator's price rights include
 * StockPrice or SalePrice. Rights are read through a new OperGrantService on each call, and cols
 * is changed in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class CRGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, so any columns added below land after whatever it leaves
            // in the list.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantSrv = new OperGrantService();

            // All three column definitions are built before any right is checked; the ones the
            // operator lacks rights for are never added.
            t_sys_grid_column_setting saleColumn = new t_sys_grid_column_setting()
            {
                flag = "CRGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = "",
            };
            t_sys_grid_column_setting saleTotalColumn = new t_sys_grid_column_setting()
            {
                flag = "CRGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = "",
            };
            // Unlike the two price columns, the stock column sets editable to "0" and uses a plain
            // span editor.
            t_sys_grid_column_setting stockColumn = new t_sys_grid_column_setting()
            {
                flag = "CRGrid",
                field = "stock_qty",
                title = "库存数量",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "span",
                editable = "0",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = "",
            };

            var hasStokRight = grantSrv.HasStockRight(operId);
            //库存数量
            if (hasStokRight)
            {
                cols.Add(stockColumn);
            }
            // Either price right adds the same two retail columns, and with neither they stay out.
            // Example: an operator with the stock right and only SalePrice gets stock_qty,
            // sale_price and sale_total appended in that order.
            var rightList = grantSrv.GetPriceRights(operId);
            if (rightList.Contains(PriceGrantType.StockPrice))
            {
                cols.Add(saleColumn);
                cols.Add(saleTotalColumn);
            }
            else if (rightList.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(saleColumn);
                cols.Add(saleTotalColumn);
            }
        }
    }
}
