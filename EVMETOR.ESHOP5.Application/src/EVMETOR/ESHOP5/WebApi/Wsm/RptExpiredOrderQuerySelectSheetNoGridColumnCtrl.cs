/*
 * Rewrites a report grid's column settings in place: if an order_status column exists, it becomes
 * a supcust_no column with a new title and no formatter, and other columns are left untouched.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;


using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// 过期订单查询选择查询单号处理
    /// </summary>
    public class RptExpiredOrderQuerySelectSheetNoGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Only the first column whose field is exactly order_status is changed; if there is
            // none, nothing happens.
            var col = cols.FirstOrDefault(e => e.field == "order_status");
            if (col != null)
            {
                col.field = "supcust_no";
                col.title = "客户";
                // The formatter is cleared so the order_status formatting is not applied to
                // supcust_no values.
                col.formatter = "";
            }
        }
    }
}
