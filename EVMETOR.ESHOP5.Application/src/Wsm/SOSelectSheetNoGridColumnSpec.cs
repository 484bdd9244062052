/*
 * Appends a customer-name column to the "BaseSelectSheetNo" grid every time Spec runs. There is no
 * setting or rights check.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    class SOSelectSheetNoGridColumnSpec:IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // The column is left-aligned, sortable and placed at orderIndex 3. Each call builds
            // and appends a fresh entry, so calling Spec twice on one list adds it twice.
            t_sys_grid_column_setting colCustName = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "cust_name",
                title = "客户",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            cols.Add(colCustName);
        }
    }
}
