/*
 * Builds the column list for the TY grid according to the operator's price rights. The base class
 * processes the columns first. Then the price and amount columns are appended, but only when the
 * operator holds either price grant.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TYGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs before the two columns below are added, so it never sees
            // them.
            base.DealColumnsWithOperRights(operId, cols);

            DOSetting doSetting = new DOSetting();

            OperGrantService service = new OperGrantService();
            // The price column is marked editable with a price editor and sits at position 9, just
            // before the amount column at position 10.
            t_sys_grid_column_setting colPrice = new t_sys_grid_column_setting { flag = "TYGrid", field = "price", title = "配送价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edPriceNumber", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting colMoney = new t_sys_grid_column_setting { flag = "TYGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            List<Domain.Admin.Contract.PriceGrantType> prices = service.GetPriceRights(operId);
            // Either the 进价 grant or the 售价 grant adds the same two columns, so one right is
            // enough. With neither, both columns stay out of the grid, hiding prices from that
            // operator.
            if (prices.Contains(Domain.Admin.Contract.PriceGrantType.进价))
            {
                cols.Add(colPrice);
                cols.Add(colMoney);
            }
            else if (prices.Contains(Domain.Admin.Contract.PriceGrantType.售价))
            {
                cols.Add(colPrice);
                cols.Add(colMoney);
            }
        }
    }
}
