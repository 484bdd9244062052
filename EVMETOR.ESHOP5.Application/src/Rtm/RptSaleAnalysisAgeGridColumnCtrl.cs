/*
 * Appends a set of amount columns to the column list for the age-based sale analysis report grid,
 * chosen by the operator's price rights. Seven column definitions are built up front. The price
 * rights returned by OperGrantService then decide which of them are added to the caller's list.
 * Existing entries in the list are never removed or changed; the method only adds to it.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisAgeGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {

            // The first four columns share the same layout and amount formatter and differ only in
            // field, title and orderIndex (7, 9, 11, 13), which is what fixes their display order,
            // not the order they are added to the list.
            var col1 = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisAge", field = "sale_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var col2 = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisAge", field = "ret_amt", title = "退货金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            var col3 = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisAge", field = "giv_amt", title = "赠送金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var col4 = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisAge", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            // The stock cost column is the only one that is withheld from retail-only operators,
            // so it is added separately further down.
            var col5 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisAge",
                field = "stock_cost_amt",
                title = "库存金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            var col6 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisAge",
                field = "profit_amt",
                title = "毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // The rate column uses the percent formatter, unlike the six amount columns.
            var col7 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisAge",
                field = "profit_rate",
                title = "毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };


            var operGrantSrv = new OperGrantService();
            var priceGrants = operGrantSrv.GetPriceRights(operId);

            // Cost rights take priority: the operator gets all seven columns and the method
            // returns at once.
            if (priceGrants.Contains(PriceGrantType.CostAllow))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
                cols.Add(col7);
                // Returning here also skips the SalesAllow check below, so col5 cannot be added
                // twice.
                return;
            }
            else if (priceGrants.Contains(PriceGrantType.RetailAllow))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col6);
                cols.Add(col7);
            }

            // This check runs whether or not retail rights matched. With retail and sales rights,
            // col5 lands after col7 in the list, though its orderIndex 16 still places it before
            // the profit columns. With sales rights alone, col5 is the only column added, and with
            // none of the three rights nothing is added.
            if (priceGrants.Contains(PriceGrantType.SalesAllow))
            {
                cols.Add(col5);
            }

        }
    }
}
