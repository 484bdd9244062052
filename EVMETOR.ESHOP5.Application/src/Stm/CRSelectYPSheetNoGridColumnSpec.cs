/*
 * Reshapes a sheet-number selection grid's column list in place. It removes the order_status and
 * work_date columns, then appends warehouse, operator and operation-date columns. The new columns
 * use orderIndex 2 to 4 and the BaseSelectSheetNo flag.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm {
    public class CRSelectYPSheetNoGridColumnSpec : IGridColumnSpec {
        /// <summary>
        /// Both columns must be present. First throws InvalidOperationException when no column
        /// matches. Because the removals run one after the other, a missing work_date throws after
        /// order_status has already been removed.
        /// </summary>
        public void Spec(System.Collections.Generic.IList<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols) {
            cols.Remove(cols.First(m => m.field == "order_status"));
            cols.Remove(cols.First(m => m.field == "work_date"));
            // The warehouse column shows the branch_name field.
            t_sys_grid_column_setting branch_name = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "仓库",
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
            t_sys_grid_column_setting oper_name = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "oper_name",
                title = "操作员",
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
            // The date formatter is used here, while the other two added columns have no
            // formatter.
            t_sys_grid_column_setting oper_date = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "oper_date",
                title = "操作日期",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""


            };

            // The new columns are added at the end of the list.
            cols.Add(branch_name);
            cols.Add(oper_name);
            cols.Add(oper_date);
        }
    }
}
