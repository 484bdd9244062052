/*
 * Adjusts the grid columns for the RptLuggageQuerySum report after the base class has handled
 * operator rights. It builds two extra columns, cost_price at position 6 and cost_amt at position
 * 7, and appends both only when the operator's price rights include All or PurchasePrice. With
 * neither right, the list stays as the base call left it, so cost figures never appear as columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptLuggageQuerySumGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService grantService = new OperGrantService();
            t_sys_grid_column_setting buyPriceColumn = new t_sys_grid_column_setting()
            {
                flag = "RptLuggageQuerySum",
                field = "cost_price",
                title = "成本价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting saleAmtColumn = new t_sys_grid_column_setting()
            {
                flag = "RptLuggageQuerySum",
                field = "cost_amt",
                title = "成本金额",
                width = 90,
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
                operId = ""
            };
            var priceRights = grantService.GetPriceRights(operId);
            //全部权限，显示
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(buyPriceColumn);
                cols.Add(saleAmtColumn);
                // Returning here stops an operator holding both All and PurchasePrice from getting
                // each column added twice.
                return;
            }
            if (priceRights.Contains(PriceGrantType.PurchasePrice) )
            {
                cols.Add(buyPriceColumn);
                cols.Add(saleAmtColumn);
            }
        }
    }
}
