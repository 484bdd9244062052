using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.WebApi.Wsm
{
    /// <summary>
    /// Adjusts the order-number picker grid to show customers.
    /// </summary>
    public class RptExpiredOrderQuerySelectSheetNoGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var orderStatusColumn = cols.FirstOrDefault(e => e.field == "order_status");

            if (orderStatusColumn != null)
            {
                // Points the column at supcust_no, which holds the customer name. The formatter is
                // cleared so no status formatting runs on names.
                orderStatusColumn.field = "supcust_no";
                orderStatusColumn.title = "客户";
                orderStatusColumn.formatter = "";
            }
        }
    }
}
