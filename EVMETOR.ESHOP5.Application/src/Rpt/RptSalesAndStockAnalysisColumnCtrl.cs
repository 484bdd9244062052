/*
 * Decides which price-sensitive columns of the sales-and-stock analysis grid an operator may see,
 * by appending to the caller's column list in place. Twelve column settings are built up front,
 * each tagged with the flag of the first existing column. The operator's price rights then pick
 * which of them are added. The All right adds every permitted column and stops; otherwise the
 * Retail, Supplier and Branch blocks each add their own share. Purchase price and retail price are
 * withheld whenever the flag names the class or brand report.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 类型统计门店销售库存分析表字段权限
    /// </summary>
    public class RptSalesAndStockAnalysisColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Nothing is returned or removed; the result is the caller's list with columns appended.
        /// cols[0].flag is read both to tag the new columns and to decide whether the price columns
        /// are allowed.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every added column copies the flag of the first existing column, so cols must hold
            // at least one entry; an empty list throws.
            t_sys_grid_column_setting colPiQty = new t_sys_grid_column_setting { flag = cols[0].flag, field = "pi_qty", title = "采购数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            // Quantity columns use width 80 and the qty formatter; amount columns use width 120
            // and the amount formatter, with the two unit-price columns narrowed to 80.
            t_sys_grid_column_setting colPiAmt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "pi_amt", title = "采购金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting colPrice = new t_sys_grid_column_setting { flag = cols[0].flag, field = "price", title = "进价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting colSaleQnty = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sale_qnty", title = "销售数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting colSaleMoney = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sale_money", title = "销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting colSaleProfit = new t_sys_grid_column_setting { flag = cols[0].flag, field = "sale_profit", title = "销售毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            t_sys_grid_column_setting colTotSaleCost = new t_sys_grid_column_setting { flag = cols[0].flag, field = "tot_sale_cost", title = "销售成本", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            t_sys_grid_column_setting colStockQty = new t_sys_grid_column_setting { flag = cols[0].flag, field = "stock_qty", title = "库存数量", width = 80, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            t_sys_grid_column_setting colStockCost = new t_sys_grid_column_setting { flag = cols[0].flag, field = "stock_cost", title = "库存成本", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            t_sys_grid_column_setting colStockSaleAmt = new t_sys_grid_column_setting { flag = cols[0].flag, field = "stock_sale_amt", title = "库存零售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            // orderIndex runs from 14 to 25 in declaration order, while the Add calls below follow
            // a different order, so the list position of a column does not match its orderIndex.
            t_sys_grid_column_setting colPiAmtNotax = new t_sys_grid_column_setting { flag = cols[0].flag, field = "pi_amt_notax", title = "不含税采购金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            OperGrantService srv = new OperGrantService();
            // The returned list can hold several rights at once, and each is tested with Contains
            // rather than as a single value.
            List<PriceGrantType> lst = srv.GetPriceRights(operId);

            // All price rights add the full column set and return early, so the per-right blocks
            // below never add duplicates.
            if (lst.Contains(PriceGrantType.All))
            {
                // For the class or brand report this path appends 10 columns; for any other flag
                // it appends all 12.
                cols.Add(colPiQty);
                cols.Add(colPiAmt);

                //如果是类型统计或品牌统计，不返回进价和零售价字段
                if (cols[0].flag != "RptSalesAndStockAnalysisClass" && cols[0].flag != "RptSalesAndStockAnalysisBrand")
                {
                    cols.Add(colPrice);
                    cols.Add(colSalePrice);
                }

                cols.Add(colSaleQnty);
                cols.Add(colSaleMoney);
                cols.Add(colSaleProfit);

                cols.Add(colTotSaleCost);
                cols.Add(colStockQty);
                cols.Add(colStockCost);
                cols.Add(colStockSaleAmt);

                cols.Add(colPiAmtNotax);

                return;
            }

            // The Retail, Supplier and Branch rights are checked independently and add disjoint
            // columns, so an operator holding several gets their union.
            if (lst.Contains(PriceGrantType.Retail))
            {
                //如果是类型统计或品牌统计，不返回进价和零售价字段
                if (cols[0].flag != "RptSalesAndStockAnalysisClass" && cols[0].flag != "RptSalesAndStockAnalysisBrand")
                {
                    // The retail price column is added only outside the class and brand reports,
                    // as in the All branch.
                    cols.Add(colSalePrice);
                }

                // Retail rights expose retail-side amounts and sale quantity, but not cost or
                // purchase figures.
                cols.Add(colSaleMoney);
                // Sale profit needs both Retail and Branch rights; Branch alone never adds it,
                // because this test sits inside the Retail block.
                if (lst.Contains(PriceGrantType.Branch))
                {
                    cols.Add(colSaleProfit);
                }
                // For example, Retail plus Branch on the class report gives sale_money,
                // sale_profit, stock_sale_amt and sale_qnty here, then tot_sale_cost, stock_cost
                // and stock_qty from the Branch block, seven columns in total.
                cols.Add(colStockSaleAmt);
                cols.Add(colSaleQnty);
            }

            // Supplier rights expose purchase quantity and amounts, including the tax-exclusive
            // amount.
            if (lst.Contains(PriceGrantType.Supplier))
            {
                // Purchase price follows the same class and brand exclusion as retail price, so
                // these reports get only the purchase amounts and quantity from this block.
                cols.Add(colPiAmt);

                //如果是类型统计或品牌统计，不返回进价和零售价字段
                if (cols[0].flag != "RptSalesAndStockAnalysisClass" && cols[0].flag != "RptSalesAndStockAnalysisBrand")
                {
                    cols.Add(colPrice);
                }

                cols.Add(colPiAmtNotax);
                cols.Add(colPiQty);
            }

            // Branch rights expose cost-side values and stock quantity.
            if (lst.Contains(PriceGrantType.Branch))
            {
                // Sale profit is not added here; it appears only when Retail is also held, through
                // the check in the Retail block.
                cols.Add(colTotSaleCost);
                cols.Add(colStockCost);
                cols.Add(colStockQty);
            }
        }
    }
}
