using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 从数据库动态启用的GRID 样式
    /// 在模块化开发完成后，我们将实现样式定制化的实现业务
    /// 目前灰度发布，临时使用
    /// </summary>
    public interface IGridPatternCollumn
    {
        /// <summary>
        /// 定制化列
        /// </summary>
        /// <param name="cols"></param>
        void DealColumns(List<t_sys_grid_column_setting> cols);
    }
}
