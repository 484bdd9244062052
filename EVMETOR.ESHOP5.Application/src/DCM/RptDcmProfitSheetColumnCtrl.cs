/*
 * Adds the cost price and cost amount columns to the profit sheet grid only for operators whose
 * price rights include Root or ProfitAfterCostPrice; other operators' column lists come back
 * unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptDcmProfitSheetColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            #region ColumnDefine
            // Both columns are tagged with flag RptDeliveryProfitSheet, not the class name, and
            // take orderIndex 8 and 9.
            t_sys_grid_column_setting costPriceCol = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitSheet", field = "cost_price", title = "成本价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting costAmtCol = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitSheet", field = "cost_amt", title = "成本金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            #endregion

            OperGrantService operGranter = new OperGrantService();
            var prices = operGranter.GetPriceRights(operId);
            // Root returns straight after adding, so ProfitAfterCostPrice is checked only for
            // operators without Root; both grant the same two columns.
            if (prices.Contains(Domain.Admin.Contract.PriceGrantType.Root))
            {
                cols.Add(costPriceCol);
                cols.Add(costAmtCol);
                return;
            }
            if (prices.Contains(Domain.Admin.Contract.PriceGrantType.ProfitAfterCostPrice))
            {
                cols.Add(costPriceCol);
                cols.Add(costAmtCol);
                return;
            }
            return;
        }
    }
}
