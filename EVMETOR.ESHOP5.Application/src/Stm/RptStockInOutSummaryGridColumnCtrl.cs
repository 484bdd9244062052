/*
 * Appends the average price and amount columns, for both the in and out sides, to the
 * "RptStockInOutSummary" grid. They are added when the operator's price rights include All or
 * InPrice; an operator with only SalePrice, or no rights, gets none of them.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutSummaryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex 17, 18, 20 and 21 place the in figures before the out figures; these four
            // columns leave 19 unused.
            t_sys_grid_column_setting t1 = new t_sys_grid_column_setting { flag = "RptStockInOutSummary", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting t2 = new t_sys_grid_column_setting { flag = "RptStockInOutSummary", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting t3 = new t_sys_grid_column_setting { flag = "RptStockInOutSummary", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            t_sys_grid_column_setting t4 = new t_sys_grid_column_setting { flag = "RptStockInOutSummary", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var operGrantService = new OperGrantService();
            var priceRights = operGrantService.GetPriceRights(operId);
            // Both branches add the same four columns, so All and InPrice rights give an identical
            // grid here.
            if (priceRights.Contains(PriceGrantType.All)) {
                cols.Add(t1);
                cols.Add(t2);
                cols.Add(t3);
                cols.Add(t4);
            } else if (priceRights.Contains(PriceGrantType.InPrice)) {
                cols.Add(t1);
                cols.Add(t2);
                cols.Add(t3);
                cols.Add(t4);
            }
        }
    }
}
