/*
 * Adjusts the order query grid's column list for one operator. The base class processes the list
 * first; then sale price and order amount columns are appended when the operator's price rights
 * allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WScanOrderQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            
            OperGrantService SrvOpergrant = new OperGrantService();
            // Both columns carry the WScanOrderQuery flag; orderIndex 13 and 3 set their positions
            // among the other columns, and the "price" and "amount" formatters set how their
            // values show.
            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting() { flag = "WScanOrderQuery", field = "saleprice", title = "售价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, editable = "", operId = "" };
            t_sys_grid_column_setting amoutCol = new t_sys_grid_column_setting() { flag = "WScanOrderQuery", field = "tot_amt", title = "订单金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, editable = "", operId = "" };
            List<PriceGrantType> priceRights = SrvOpergrant.GetPriceRights(operId);
            
            // Both columns are added when the rights include NoPrice or ReadPrice. With neither,
            // the list keeps only what the base call left, so no sale price or amount column comes
            // from here.
            if (priceRights.Contains(PriceGrantType.NoPrice))
            {
                cols.Add(salePriceCol);
                cols.Add(amoutCol);
            }
            else if (priceRights.Contains(PriceGrantType.ReadPrice))
            {
                cols.Add(salePriceCol);
                cols.Add(amoutCol);
            }
        }
    }
}
