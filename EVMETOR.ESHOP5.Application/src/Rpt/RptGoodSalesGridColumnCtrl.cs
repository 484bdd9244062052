/*
 * Extends the base grid column handling for the goods sales report by appending stock and money
 * columns according to the operator's rights. The base processing runs first. New column settings
 * are then built with the flag of the first existing column and appended to the end of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptGoodSalesGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // Column settings with fixed order indexes 5 and 7 to 10, titled stock quantity, sales
            // amount, sales cost, gross profit and gross margin. cols[0] requires at least one
            // column to remain after the base call.
            t_sys_grid_column_setting stock_qty = new t_sys_grid_column_setting { flag = cols[0].flag, field = "stock_qty", title = "库存数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sale_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting avg_costamt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "avg_costamt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting avg_profitamt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "avg_profitamt", title = "毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting avg_rate = new t_sys_grid_column_setting { flag = cols[0].flag, field = "avg_rate", title = "毛利率", width = 90, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };

            OperGrantService ogs = new OperGrantService();
            // Price rights are read once, while stock_qty depends on a separate stock right.
            var rights = ogs.GetPriceRights(operId);
            if (ogs.HasStockRight(operId))
            {
                cols.Add(stock_qty);
            }
            // SaleProfit alone grants all four money columns. Without it, SaleCostProfit adds only
            // sale_amt and CostProfit adds cost, profit and margin, so holding both of those
            // yields the same four.
            if (rights.Contains(PriceGrantType.SaleProfit))
            {
                cols.Add(sale_amt);
                cols.Add(avg_costamt);
                cols.Add(avg_profitamt);
                cols.Add(avg_rate);
            }
            else
            {
                if (rights.Contains(PriceGrantType.SaleCostProfit))
                {
                    cols.Add(sale_amt);
                }
                if (rights.Contains(PriceGrantType.CostProfit))
                {
                    cols.Add(avg_costamt);
                    cols.Add(avg_profitamt);
                    cols.Add(avg_rate);
                }
            }
        }
    }
}
