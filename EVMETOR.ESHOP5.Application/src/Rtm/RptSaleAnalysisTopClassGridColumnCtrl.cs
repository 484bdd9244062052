/*
 * Adds amount-related grid columns for the top-class sales report, based on the operator's price
 * rights. Seven column settings are built in full, with fixed orderIndex positions, and the rights
 * returned by OperGrantService decide which of them are appended to the caller's list. With the
 * All right, all seven are appended and the method returns. Otherwise NoStockCost adds every
 * column except stock cost, and OnlyStockCost adds stock cost alone. An operator with neither
 * right gets none of these columns.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 按大类销售分析 - 列控制类
    /// </summary>
    public class RptSaleAnalysisTopClassGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据价格权限动态处理列信息
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every column shares the same flag, width, alignment and an empty operId; only field,
            // title, formatter and orderIndex differ. The orderIndex values 7, 9, 11, 13, 16, 18
            // and 19 fix where each column sits.
            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = 7,
                operId = "",
            };

            t_sys_grid_column_setting colRetAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
                field = "ret_amt",
                title = "退货金额",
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
                orderIndex = 9,
                operId = "",
            };

            t_sys_grid_column_setting colGivAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
                field = "giv_amt",
                title = "赠送金额",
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
                orderIndex = 11,
                operId = "",
            };

            t_sys_grid_column_setting colSumAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
                field = "sum_amt",
                title = "金额小计",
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
                orderIndex = 13,
                operId = "",
            };
            // 库存金额
            t_sys_grid_column_setting colSKAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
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
            // profit_amt is net sales minus cost, so showing it depends on the same price rights
            // as the other amount columns.
            t_sys_grid_column_setting colProfit = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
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
                operId = "",
            };
            // 毛利率
            t_sys_grid_column_setting colProfitRate = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisTopClass",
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
                operId = "",
            };
            // The grant service is created here directly rather than received from outside, and
            // its price rights are read once per call.
            OperGrantService Srv = new OperGrantService();
            List<PriceGrantType> priceRights = Srv.GetPriceRights(operId);
            // All grants every column, including stock cost, and the return stops the later checks
            // from adding columns a second time.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(colSaleAmt);
                cols.Add(colRetAmt);
                cols.Add(colGivAmt);
                cols.Add(colSumAmt);
                cols.Add(colSKAmt);
                cols.Add(colProfit);
                cols.Add(colProfitRate);
                return;
            }
            // NoStockCost and OnlyStockCost are checked independently, so an operator holding both
            // still gets all seven columns, with stock cost appended last.
            if (priceRights.Contains(PriceGrantType.NoStockCost))
            {
                cols.Add(colSaleAmt);
                cols.Add(colRetAmt);
                cols.Add(colGivAmt);
                cols.Add(colSumAmt);
                cols.Add(colProfit);
                cols.Add(colProfitRate);
            }
            // When stock cost is the only right, stock_cost_amt is the only amount column added,
            // and the sales and profit columns stay out of the list.
            if (priceRights.Contains(PriceGrantType.OnlyStockCost))
            {
                cols.Add(colSKAmt);
            }
        }
    }
}
