/*
 * Appends a fixed set of six BaseSelectSheetNo column settings to the caller's list. No rights or
 * system settings are consulted, so every call adds the same columns. The columns are added in
 * ascending orderIndex order, from 2 to 7.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class DOSelectDYSheetNoGridColumnSpec: IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // Every column here uses flag "BaseSelectSheetNo" and left-aligned cells with centered
            // headers. They differ in field, title, width, formatter, sortable and visibility.
            t_sys_grid_column_setting col11 = new t_sys_grid_column_setting()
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
                operId = "",
            };

            #region 面单表头5列

            // col12 through col16 fall under the region marked as five header columns. col11 is
            // outside it, so the list gets six columns in total.
            t_sys_grid_column_setting col12 = new t_sys_grid_column_setting()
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
                operId = "",
            };

            // This column shows the Used_VoucherText field. col14 carries Used_Voucher with
            // orderIndex 5, right after this column's orderIndex 4.
            t_sys_grid_column_setting col13 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "Used_VoucherText",
                title = "是否引用",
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
                orderIndex = 4,
                operId = "",
            };

            // The only column here that is hidden ("1"), has zero width, an empty title and is not
            // printed.
            t_sys_grid_column_setting col14 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "Used_Voucher",
                title = "",
                width = 0,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            // The only column using the "date" formatter. It and memo are the only two marked
            // sortable.
            t_sys_grid_column_setting col15 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "oper_date",
                title = "操作时间",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };

            // memo gets the widest width in this set, 100.
            t_sys_grid_column_setting col16 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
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
                orderIndex = 7,
                operId = "",
            };
            #endregion

            // Add does not check for existing entries. Calling Spec twice on the same list adds
            // all six columns again.
            cols.Add(col11);
            cols.Add(col12);
            cols.Add(col13);
            cols.Add(col14);
            cols.Add(col15);
            cols.Add(col16);
        }
    }
}
