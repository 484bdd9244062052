using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 网格列的修改 - 本模块暂时实现了电商_销售客户 - 销售变成退货,电商_销售订单 - 订单编号变成了销售单号
    /// </summary>
    public interface IGridColumnCtrl
    {
        /// <summary>
        ///  根据操作员的权限, 处理系统网格报表设定列展示和操作行为
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols);
    }
}
