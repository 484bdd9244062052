using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Adds the amount column to the item query grid for operators with price rights.
    /// </summary>
    public class RptSSItemQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限处理Column
        /// </summary>
        /// <param name="operId">操作员Id</param>
        /// <param name="cols">列供参考集合</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, and the amount column is added after it.
            base.DealColumnsWithOperRights(operId, cols);
            var operGrantService = new OperGrantService();
            var newCol = new t_sys_grid_column_setting
            {
                flag = "RptSSItemQuery",
                field = "sml_sub_amt",
                title = "小计金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };
            var prices = operGrantService.GetPriceRights(operId);
            // Only cost or retail price rights show the amount. Without either right, sml_sub_amt
            // never appears in the grid.
            if (prices.Contains(PriceGrantType.Cost) || prices.Contains(PriceGrantType.Retail))
            {
                cols.Add(newCol);
            }
        }
    }
}
