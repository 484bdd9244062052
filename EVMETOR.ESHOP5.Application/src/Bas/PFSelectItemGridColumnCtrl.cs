/*
 * Adds a purchase-price column to an item-selection grid when the operator holds the All or the
 * Purchase price right; with neither, the list is left as it was.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class PFSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService operGrantServ = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantServ.GetPriceRights(operId);

            // A new column object is built on each call, so separate calls never hand the same
            // instance to two lists.
            t_sys_grid_column_setting _price = new t_sys_grid_column_setting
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

            // The return after All keeps an operator who holds both All and Purchase from getting
            // the column twice.
            if (priceRights.Contains(PriceGrantType.All)) { cols.Add(_price); return; }
            if (priceRights.Contains(PriceGrantType.Purchase)) { cols.Add(_price); }
        }
    }
}
