/*
 * Appends the requesting-branch and delivering-branch name columns to the column list of the
 * "BaseSelectSheetNo" grid. It checks no rights and adds both columns on every call.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TOSelectAPSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // Both columns are narrow (width 60), left-aligned, visible and printable. They have
            // empty formatter, sortable and checkbox strings rather than the "0"/"1" flags, and
            // orderIndex 2 and 3 fix their positions.
            var branch_name = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "要货分店",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };
            var d_branch_name = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "发货分店",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // Appended to whatever cols already holds; nothing is checked for duplicates, so a
            // second call adds both columns again.
            cols.Add(branch_name);
            cols.Add(d_branch_name);
        }
    }
}
