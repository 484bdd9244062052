/*
 * Adjusts the grid columns of the stock-adjustment query report for a given operator. The base
 * class first processes the column list. Then two price columns, unit price and adjustment amount,
 * are appended only when the operator's price rights include sale price or inventory price.
 * Otherwise the list stays as the base class left it.
 */
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockAdjustQueryTopGridColumnCtrl : BaseGridColumnCtrl
    {
        #region 根据权限控制对列进行控制的方法
        //根据权限控制对列进行控制的方法
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so any price columns are added to the list it leaves.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService svc = new OperGrantService();
            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQueryTop",
                field = "valid_price",
                title = "单价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQueryTop",
                field = "sub_amt",
                title = "调整金额",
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
                orderIndex = 12,
                operId = ""
            };

            var priceRights = svc.GetPriceRights(operId);
            // Either right is enough. Both branches add the same two columns and return, so each
            // column is added only once even when the operator holds both rights.
            if (priceRights.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(col);
                cols.Add(col1);
                return;
            }
            // This check is reached only without the sale-price right. An operator holding neither
            // right gets no unit-price or amount column.
            if (priceRights.Contains(PriceGrantType.InventoryPrice))
            {
                cols.Add(col);
                cols.Add(col1);
                return;
            }
        }
        #endregion
    }
}
