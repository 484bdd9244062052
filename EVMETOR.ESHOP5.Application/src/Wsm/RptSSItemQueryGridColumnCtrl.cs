/*
 * Adjusts the RptSSItemQuery grid columns for each operator. After the base class has processed
 * the list, it appends a right-aligned, sortable, printable sml_sub_amt column formatted as an
 * amount, but only when the operator's price rights include Cost or All. For operators with
 * neither right, this method adds nothing, so the summed amount column is not added to their grid
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptSSItemQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var service = new OperGrantService();
            var newCol = new t_sys_grid_column_setting()
            {
                flag = "RptSSItemQuery",
                field = "sml_sub_amt",
                title = "小计金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            var canSeeCostPrice = service.GetPriceRights(operId);
            if (canSeeCostPrice.Contains(PriceGrantType.Cost) || canSeeCostPrice.Contains(PriceGrantType.All))
            {
                cols.Add(newCol);
            }

        }
    }
}
