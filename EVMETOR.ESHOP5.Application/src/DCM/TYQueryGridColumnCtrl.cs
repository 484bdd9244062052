/*
 * Sets up the columns of the TY query grid. Unlike the detail grid, it implements the interface
 * directly and calls no base class. The only change it makes is appending the sheet amount column,
 * sortable at position 5, for operators with price rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TYQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting colPrice = new t_sys_grid_column_setting { flag = "TYQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center",
                formatter = "amount", editor = "", sortable = "1", hidden = "0",
                checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };

            OperGrantService service = new OperGrantService();
            List<Domain.Admin.Contract.PriceGrantType> prices = service.GetPriceRights(operId);
            // Holding either the 进价 or the 售价 grant shows the amount column. Without either, the
            // list stays unchanged.
            if (prices.Contains(Domain.Admin.Contract.PriceGrantType.进价))
            {
                cols.Add(colPrice);
            }
            else if (prices.Contains(Domain.Admin.Contract.PriceGrantType.售价))
            {
                cols.Add(colPrice);
            }
    
        }
    }
}
