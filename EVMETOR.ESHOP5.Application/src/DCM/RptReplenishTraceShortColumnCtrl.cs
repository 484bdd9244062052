/*
 * Adds the retail price column to the short replenishment trace grid when the operator holds
 * AllPrices or StockPrice, and otherwise leaves the caller's list unchanged. The else-if keeps the
 * column from being added twice.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补件追踪报表单列定义（权限控制）
    /// </summary>
    public class RptReplenishTraceShortColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This is the same definition as RptReplenishTraceColumnCtrl builds, including flag
            // RptReplenishTrace and orderIndex 18.
            t_sys_grid_column_setting priceCol = new t_sys_grid_column_setting() { flag = "RptReplenishTrace", field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };

            OperGrantService operSrv = new OperGrantService();
            List<PriceGrantType> privilege = operSrv.GetPriceRights(operId);
            if (privilege.Contains(PriceGrantType.AllPrices))
            {
                cols.Add(priceCol);
            }
            else if (privilege.Contains(PriceGrantType.StockPrice))
            {
                cols.Add(priceCol);
            }
        }

    }
}
