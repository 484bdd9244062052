/*
 * Default IGridColumnCtrl whose operator-rights hook leaves the column list unchanged; subclasses
 * may override it.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application
{
    public class BaseGridColumnCtrl : IGridColumnCtrl
    {
        public virtual void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
        }
    }
}
