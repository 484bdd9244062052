using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Adds the jf_flag column to the payment-method grid column list.
    /// </summary>
    public class BaseSelectPayWayGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// The list must be writable, because Add on a fixed-size array throws.
        /// </summary>
        public void Spec(IList<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            //设置与积分相关的列信息
                EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting jf_flag = new ESHOP5.Entity.t_sys_grid_column_setting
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
                // Appends without clearing the list or checking for an existing jf_flag column, so
                // calling Spec twice on the same list adds it twice.
                cols.Add(jf_flag);
        }
    }
}
