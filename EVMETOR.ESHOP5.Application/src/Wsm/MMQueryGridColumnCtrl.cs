/*
 * Adds the sheet_amt column to MMQueryGrid for an operator whose price rights include ALL or
 * LARGE_PRICENAMT. The class implements IGridColumnCtrl directly, so no base processing runs
 * first. For any other set of rights, cols is left unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class MMQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting colsheet_amt = new t_sys_grid_column_setting { flag = "MMQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            OperGrantService ogGrant = new OperGrantService();
            List<PriceGrantType> rights=ogGrant.GetPriceRights(operId);
            // Both branches add the same single object, so the column is appended at most once per
            // call.
            if (rights.Contains(PriceGrantType.ALL))
            {
                cols.Add(colsheet_amt);
            }
            else {
                if (rights.Contains(PriceGrantType.LARGE_PRICENAMT)){
                    cols.Add(colsheet_amt);
                }
            }
           

        }
    }
}
