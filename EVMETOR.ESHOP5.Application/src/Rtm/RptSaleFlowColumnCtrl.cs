/*
 * Chooses which price and amount columns the RptSaleFlow grid shows for one operator, appending
 * them to the caller's list in place. Selling-side columns (sale_price, sale_amt, source_price,
 * source_amt, discount_amt) need Both or SaleDepart. The purchase-side pair in_price and in_amt
 * needs Both or StockDepart. Rights come from a new OperGrantService on each call, and nothing is
 * kept between calls.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleFlowColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends only and never checks for columns already in cols, so repeated calls on one list
        /// add duplicates.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All seven settings are built on every call, even when the operator's rights add none
            // of them.
            var col1 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "sale_price", title = "销售价格", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            var col2 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "sale_amt", title = "销售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var col3 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "source_price", title = "原价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            var col4 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "source_amt", title = "原价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var col5 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "discount_amt", title = "折让金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            // col6 and col7 are the only columns that StockDepart can unlock; every other column
            // here depends on Both or SaleDepart.
            var col6 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "in_price", title = "进价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            var col7 = new t_sys_grid_column_setting { flag = "RptSaleFlow", field = "in_amt", title = "进价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };


            OperGrantService grantService = new OperGrantService();
            var grants = grantService.GetPriceRights(operId);
            // Both takes priority and adds all seven, selling and purchase columns together.
            if (grants.Contains(PriceGrantType.Both))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
                cols.Add(col7);
            }
            else if (grants.Contains(PriceGrantType.SaleDepart))
            {
                // SaleDepart without Both adds only the five selling-side columns. in_price and
                // in_amt depend on the next test.
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col5);
            }
            // The !Both guard stops in_price and in_amt from being appended a second time after
            // the Both branch. Traced: Both gives seven columns; SaleDepart alone gives five;
            // StockDepart alone gives just col6 and col7. SaleDepart plus StockDepart without Both
            // gives seven: five from the else-if, then these two.
            if (!grants.Contains(PriceGrantType.Both) && grants.Contains(PriceGrantType.StockDepart))
            {
                cols.Add(col6);
                cols.Add(col7);
            }
        }
    }
}
