using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// Grid表格定制化接口
    /// </summary>
    public interface IGridColumnSpec
    {
        /// <summary>
        /// Gridcolumns
        /// </summary>
        /// <param name="cols"></param>
        void Spec(IList<t_sys_grid_column_setting> cols);
    }
}
