/*
 * Adds price and stock columns to the SelectItemGrid column list according to the operator's
 * rights. DealColumnsWithOperRights reads the operator's price rights and adds the purchase and
 * retail price columns they allow. It then checks a separate stock right and adds the stock column
 * only when that right is held. The caller's list is extended in place and never shrunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm {
    public class OOSelectItemGridColumnCtrl : IGridColumnCtrl {
        /// <summary>
        /// Fills cols in place. With BothCostAndSale both price columns are added. Otherwise
        /// CostPriceOnly and SalePriceOnly are checked independently, so holding both single rights
        /// also yields both columns.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {

            OperGrantService operGrantSrv = new OperGrantService();

            // Rights are read through a new service instance on each call.
            var priceRights = operGrantSrv.GetPriceRights(operId);
            //根据权限可以显示的进、售价进行过滤
            t_sys_grid_column_setting price = new t_sys_grid_column_setting() {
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
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting() {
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

            // The combined right takes priority over the single-right checks.
            if (priceRights.Contains(PriceGrantType.BothCostAndSale)) {
                cols.Add(price);
                cols.Add(sale_price);
            } else {
                if (priceRights.Contains(PriceGrantType.CostPriceOnly)) {
                    cols.Add(price);
                }
                if (priceRights.Contains(PriceGrantType.SalePriceOnly)) {
                    cols.Add(sale_price);
                }
            }

            // The stock column has orderIndex 4, between the price columns at 3 and 5, yet it is
            // always added after them.
            t_sys_grid_column_setting stock_qty = new t_sys_grid_column_setting() {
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


            //根据权限展示是否可以显示库存
            bool hasRight = operGrantSrv.HasStockRight(operId);
            // Stock visibility is independent of price rights, so an operator can see stock with
            // no price columns or prices without stock.
            if (hasRight) {
                cols.Add(stock_qty);
            }

        }
    }
}
