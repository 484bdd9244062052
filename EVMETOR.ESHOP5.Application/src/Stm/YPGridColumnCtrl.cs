/*
 * Column controller that adds no columns of its own and only passes the operator and column list
 * on to the base class handling.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品调拨单详情Grid栏位控制器
    /// </summary>
    public class YPGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
        }
    }
}
