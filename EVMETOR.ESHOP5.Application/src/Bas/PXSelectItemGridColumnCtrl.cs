/*
 * Adds purchase-price and retail-price columns to an item-selection grid, each gated by its own
 * price right, with All granting both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class PXSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService operGrantServ = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantServ.GetPriceRights(operId);

            // Both column objects are built before any right is checked, so they exist even when
            // neither is added; price sits at orderIndex 3 and sale_price at 5.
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
            t_sys_grid_column_setting _sale_price = new t_sys_grid_column_setting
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

            // Returning after All stops the two checks below from appending the same objects a
            // second time when All is held alongside Purchase or Retail.
            if (priceRights.Contains(PriceGrantType.All)) { cols.Add(_price); cols.Add(_sale_price); return; }
            if (priceRights.Contains(PriceGrantType.Purchase)) { cols.Add(_price); }
            // Purchase and Retail are checked independently: holding only Retail yields just
            // sale_price, and holding neither leaves cols unchanged.
            if (priceRights.Contains(PriceGrantType.Retail)) { cols.Add(_sale_price); }
        }
    }
}
