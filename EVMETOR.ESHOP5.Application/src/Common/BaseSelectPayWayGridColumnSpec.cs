/*
 * Adds one pay-way column, the jf_flag column, to a grid's column list.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 选择支付方式列定义类
    /// </summary>
    public class BaseSelectPayWayGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// 继承接口定义方法进行定义
        /// </summary>
        /// <param name="cols"></param>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // The column is rendered through the jfFlag formatter and given orderIndex 3.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting
            {
                flag = "BaseSelectPayWayGrid",
                field = "jf_flag",
                title = "是否积分",
                width = 50,
                align = "left",
                halign = "center",
                formatter = "jfFlag",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            // The column is appended without clearing the list, so earlier columns stay and a
            // second call adds a duplicate.
            cols.Add(col);
        }
    }
}
