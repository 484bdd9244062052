/*
 * Adds price and stock columns to the SelectItemGrid according to the operator's rights: purchase
 * and retail price columns come from the price rights, and a stock quantity column comes from a
 * separate stock right. Both lookups go through one OperGrantService instance, and the stock check
 * runs whatever the price rights were.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class DOSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var service = new OperGrantService();

            List<PriceGrantType> priceRights = service.GetPriceRights(operId);

            //进货价
            t_sys_grid_column_setting inPrice = new t_sys_grid_column_setting()
            {
                flag = "SelectItemGrid",
                field = "price",
                title = "进货价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            //零售价
            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting()
            {
                flag = "SelectItemGrid",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            // PriceOperate grants both prices at once; otherwise each narrower right adds its own
            // column.
            if (priceRights.Contains(PriceGrantType.PriceOperate))
            {
                cols.Add(inPrice);
                cols.Add(salePrice);
            }
            else
            {
                // PrintBarCode and SalePriceView are checked separately, not as else-if. For
                // example, rights {PrintBarCode, SalePriceView} add price then sale_price,
                // {SalePriceView} alone adds only sale_price, and neither right adds no price
                // column.
                if (priceRights.Contains(PriceGrantType.PrintBarCode))
                {
                    cols.Add(inPrice);
                }

                if (priceRights.Contains(PriceGrantType.SalePriceView))
                {
                    cols.Add(salePrice);
                }
            }

            //库存数量
            t_sys_grid_column_setting stockQty = new t_sys_grid_column_setting()
            {
                flag = "SelectItemGrid",
                field = "stock_qty",
                title = "库存",
                width = 60,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // This is independent of every price right, so an operator without any price right can
            // still see stock_qty. The column is appended after any price columns.
            bool hasStockRight = service.HasStockRight(operId);
            if (hasStockRight)
            {
                cols.Add(stockQty);
            }
        }
    }
}
