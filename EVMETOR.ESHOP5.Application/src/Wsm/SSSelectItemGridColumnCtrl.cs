/*
 * Adds the price and stock columns to the select-item grid's column list according to the
 * operator's rights, which it looks up through OperGrantService. The list passed in is extended in
 * place, not replaced. The wholesale and retail price columns are appended first, then the stock
 * column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 选货功能选货表头列权限控制
    /// </summary>
    public class SSSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据权限处理表格列信息
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="cols">表格列集合</param>
        public void DealColumnsWithOperRights(string operId,List<t_sys_grid_column_setting> cols)
        {
            OperGrantService os = new OperGrantService();
            List<PriceGrantType> priceRights = os.GetPriceRights(operId);
            //列权限
            t_sys_grid_column_setting basePriceSetting = new t_sys_grid_column_setting { 
                flag = "SelectItemGrid",
                field = "base_price",
                title = "批发价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint="1",
                styler="",
                orderIndex=3,
                operId=""
            };

            t_sys_grid_column_setting salePriceSetting = new t_sys_grid_column_setting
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
            // The WH right grants both price columns at once. Without it, OW adds the wholesale
            // price and OR adds the retail price, so an operator holding both OW and OR also gets
            // both columns.
            if (priceRights.Contains(PriceGrantType.WH))
            {
                cols.Add(basePriceSetting);
                cols.Add(salePriceSetting);
            }
            else
            {
                if (priceRights.Contains(PriceGrantType.OW))
                {
                    cols.Add(basePriceSetting);
                }
                if (priceRights.Contains(PriceGrantType.OR))
                {
                    cols.Add(salePriceSetting);
                }
            }

            // orderIndex 4 places stock between the wholesale (3) and retail (5) price columns
            // when the grid sorts by orderIndex, even though it is appended last. Nothing here
            // checks cols for an existing entry with the same field.
            t_sys_grid_column_setting stockQtyColObj = new t_sys_grid_column_setting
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

            // Stock visibility is decided separately from the price rights, so an operator may see
            // stock with no price columns, or price columns with no stock.
            bool stockRgtFlag = os.HasStockRight(operId);
            if (stockRgtFlag)
            {
                cols.Add(stockQtyColObj);
            }

        }
    }
}
