/*
 * Adds the price-sensitive columns to a report grid according to the operator's price rights.
 * Twelve column definitions are built up front, each taking its flag from the first existing
 * column, which identifies the report, so cols must not be empty. With the all right, every column
 * is added and the method returns. Otherwise the salePrice, buyPrice and profit rights each add
 * their own four columns; these groups do not overlap, so combined rights never add a column
 * twice. An operator with none of these rights gets no extra columns.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalelessnessAnalysisColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols arrives holding the report's base columns and is extended in place; cols[0] is read
        /// before anything is added.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every column copies the flag of cols[0], has an empty operId and is visible,
            // printable and not sortable. Quantity and price fields are 80 wide and amount fields
            // 120.
            t_sys_grid_column_setting colpi_qty = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "pi_qty", title = "采购数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting colpi_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "pi_amt", title = "采购金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting colbuy_price = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "price", title = "进价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting colsale_price = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting colsaleing_qnty = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sale_qnty", title = "销售数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting colsale_money = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sale_money", title = "销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting colsale_profit = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sale_profit", title = "销售毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting coltot_sale_cost = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "tot_sale_cost", title = "销售成本", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting colstock_qty = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_qty", title = "库存数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting colstock_cost = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_cost", title = "库存成本", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting colstock_sale_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_sale_amt", title = "库存零售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting colpi_amt_notax = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "pi_amt_notax", title = "不含税采购金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex =19, operId = "" };

            OperGrantService grantService = new OperGrantService();
            // Rights come back as a list, so an operator can hold several and collect every
            // matching group below.
            List<PriceGrantType> pgts = grantService.GetPriceRights(operId);
            // The all right adds the columns in orderIndex order and returns early, so the
            // narrower checks below never run for it.
            if (pgts.Contains(PriceGrantType.all))
            {
                cols.Add(colpi_qty);
                cols.Add(colpi_amt);
                // The three summary reports identified by these flags never get the price and
                // sale_price columns, so under all they receive ten columns instead of twelve.
                if (cols[0].flag != "RptSalelessnessAnalysisClass" && cols[0].flag != "RptSalelessnessAnalysisBrand" && cols[0].flag != "RptSalelessnessAnalysisBranch")
                {
                    cols.Add(colbuy_price);
                    cols.Add(colsale_price);
                }
                cols.Add(colsaleing_qnty);
                cols.Add(colsale_money);
                cols.Add(colsale_profit);
                cols.Add(coltot_sale_cost);
                cols.Add(colstock_qty);
                cols.Add(colstock_cost);
                cols.Add(colstock_sale_amt);
                cols.Add(colpi_amt_notax);
                return;
            }
            // The sale-price right adds retail-side values: sale price, sales amount, stock at
            // retail and sales quantity.
            if (pgts.Contains(PriceGrantType.salePrice))
            {
                if (cols[0].flag != "RptSalelessnessAnalysisClass" && cols[0].flag != "RptSalelessnessAnalysisBrand" && cols[0].flag != "RptSalelessnessAnalysisBranch")
                {
                    cols.Add(colsale_price);
                }
                cols.Add(colsale_money);
                cols.Add(colstock_sale_amt);
                cols.Add(colsaleing_qnty);
            }
            if (pgts.Contains(PriceGrantType.buyPrice))
            {
                cols.Add(colpi_amt);
                if (cols[0].flag != "RptSalelessnessAnalysisClass" && cols[0].flag != "RptSalelessnessAnalysisBrand" && cols[0].flag != "RptSalelessnessAnalysisBranch")
                {
                    cols.Add(colbuy_price);
                }
                cols.Add(colpi_amt_notax);
                cols.Add(colpi_qty);
            }
            // The profit right also carries stock_qty, so without it stock quantity stays hidden
            // even when the sale-price right is held.
            if (pgts.Contains(PriceGrantType.profit))
            {
                cols.Add(coltot_sale_cost);
                cols.Add(colstock_cost);
                cols.Add(colstock_qty);
                cols.Add(colsale_profit);
            }
        }
    }
}
