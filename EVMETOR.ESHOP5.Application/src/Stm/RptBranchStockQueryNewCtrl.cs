/*
 * Adds the purchase-price and sale-price columns to the grid column list for the report flag
 * RptBranchStockQueryNew, according to the price rights OperGrantService returns for the operator.
 * A price column is added only when the matching right is present, and with neither right the list
 * is left unchanged. The two columns are built with fixed settings and order indexes 15 and 16.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBranchStockQueryNewCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限设置表格列属性
        /// </summary>
        public void DealColumnsWithOperRights(string operId,List<t_sys_grid_column_setting> cols)
        {
            var inPriceCol = new t_sys_grid_column_setting
            {
                flag = "RptBranchStockQueryNew",
                field = "in_price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            var salePriceCol = new t_sys_grid_column_setting
            {
                flag = "RptBranchStockQueryNew",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            var operService = new OperGrantService();
            var rights = operService.GetPriceRights(operId);

            // Both returns early, so the columns are not added a second time even if Purchase or
            // Sale is also present. Note the order: Both adds sale_price first, while the separate
            // rights add in_price first.
            if (rights.Contains(PriceGrantType.Both))
            {
                cols.Add(salePriceCol);
                cols.Add(inPriceCol);
                return;
            }

            if (rights.Contains(PriceGrantType.Purchase))
            {
                cols.Add(inPriceCol);
            }

            if (rights.Contains(PriceGrantType.Sale))
            {
                cols.Add(salePriceCol);
            }

        }
    }
}
