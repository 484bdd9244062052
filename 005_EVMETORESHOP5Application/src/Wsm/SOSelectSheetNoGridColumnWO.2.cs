using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Adds a remarks column to the sheet-number picker grid.
    /// </summary>
    internal class SOSelectSheetNoGridColumnWO : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {

            // The flag ties the column to the BaseSelectSheetNo grid, and orderIndex 4 sets its
            // position among that grid's columns.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            cols.Add(col);
        }
    }
}
