/*
 * Adds an editable presell_qty quantity column to the sales order grid, but only when SSSetting's
 * SODisplayPresale returns true. Otherwise the list is left unchanged.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    internal class SOGridColumnSpec:IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // A new SSSetting is created on every call, so the setting is checked each time Spec
            // runs rather than once per instance.
            ISSSetting ssSetting = new SSSetting();
            if (ssSetting.SODisplayPresale())
            {
                t_sys_grid_column_setting colSheetAmt = new t_sys_grid_column_setting
                {
                    flag = "SOGrid",
                    field = "presell_qty",
                    title = "预售数量",
                    width = 67,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = "edNumberFormatSpan",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 30,
                    operId = ""
                };
                cols.Add(colSheetAmt);
            }
        }
    }
}
