/*
 * Appends one column definition to the caller's grid column list: a left-aligned, centre-headed,
 * printable, non-sortable memo column for the sheet-number selection grid.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 查询单据列表Grid列规范
    /// </summary>
    internal class SOSelectSheetNoGridColumnWO : IGridColumnSpec
    {
        /// <summary>
        /// 把查询单据列表Grid列规范加到对象集合里
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
          

            // Boolean-like settings are strings: "0" and "1" set sortable, hidden and isPrint, and
            // orderIndex gives the column's place in the ordering.
            var col=new t_sys_grid_column_setting()
            {

                 flag = "BaseSelectSheetNo"
                 , field = "memo"
                 , title = "备注"
                 , width = 100
                 , align = "left"
                 , halign = "center"
                 , formatter = ""
                 , editor = ""
                 , sortable = "0"
                 , hidden = "0"
                 , checkbox = ""
                 , isPrint = "1"
                 , styler = ""
                 , orderIndex = 4
                 , operId = ""

            };


            // The list is changed in place, and nothing checks for an existing memo column, so
            // calling Spec twice adds it twice.
            cols.Add(col);
        }
    }
}
