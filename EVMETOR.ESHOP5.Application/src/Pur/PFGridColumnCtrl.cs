/*
 * Extends the base grid column handling so the old_price column is appended only for operators
 * whose price rights include buy or cost prices.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class PFGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // The column is built up front with orderIndex 6, editable "0" and isPrint "1", but it
            // reaches the list only if the rights check below passes.
            t_sys_grid_column_setting col_oldprice = new t_sys_grid_column_setting { flag = "PFGrid", field = "old_price", title = "原进价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };

            OperGrantService grant = new OperGrantService();
            List<PriceGrantType> priceGrant = grant.GetPriceRights(operId);

            // Either right is enough; without both, cols stays as the base call left it, so this
            // method adds no old_price column.
            if (priceGrant.Contains(PriceGrantType.Buy) || priceGrant.Contains(PriceGrantType.Cost))
            {
                cols.Add(col_oldprice);
            }

        }
    }

}
