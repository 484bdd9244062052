/*
 * Builds the seven amount columns of the RptSaleAnalysisPriceFeature report grid and appends to
 * the caller's list only those the operator's price rights allow. The method first creates every
 * column setting. It then asks OperGrantService for the operator's price rights and picks columns
 * by which grant values the returned collection contains. Results go into the caller's list in
 * place, and nothing is returned.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Grid column hook for the price feature sales analysis: it appends columns to a list that may
    /// already hold other columns, and never removes any.
    /// </summary>
    public class RptSaleAnalysisPriceFeatureGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 销售金额         sale_amt
        /// 退货金额         ret_amt
        /// 赠送金额         giv_amt
        /// 金额小计         sum_amt
        /// 库存金额         stock_cost_amt
        /// 毛利             profit_amt
        /// 毛利率         profit_rate
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All seven columns share flag, width 80, right alignment, sortable and printable
            // settings; their orderIndex values 7, 9, 11, 13, 16, 18 and 19 leave gaps, so other
            // columns of the same grid can sit between them. An empty operId means no operator is
            // attached to the setting.
            var sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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
                operId = ""
            };
            var ret_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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
                operId = ""
            };
            var giv_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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
                operId = ""
            };
            var sum_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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
                operId = ""
            };
            var stock_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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
            var profit_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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
            // The rate is the only column using the percent formatter; every other column here is
            // formatted as an amount.
            var profit_rate = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisPriceFeature",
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

            //检查操作员的价格权限
            var grantSrv = new Domain.Admin.Implement.OperGrantService();
            // The rights are tested only with Contains, so the order of the returned grant values
            // does not matter.
            var priceGrants = grantSrv.GetPriceRights(operId);

            //拥有进货价、销售价权限，可以查看所有栏位
            if (priceGrants.Contains(Domain.Admin.Contract.PriceGrantType.BuyingSedlingPrice))
            {
                // The BuyingSedlingPrice grant adds all seven columns. The method then returns at
                // once, so the later checks cannot append the same column objects a second time.
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(giv_amt);
                cols.Add(sum_amt);
                cols.Add(stock_cost_amt);
                cols.Add(profit_amt);
                cols.Add(profit_rate);
                return;
            }

            //拥有销售价权限，不可查看库存金额
            if (priceGrants.Contains(Domain.Admin.Contract.PriceGrantType.SalePrice))
            {
                // The SalePrice grant adds six columns and leaves out stock_cost_amt. Without a
                // return here, the NottingPrice check below still runs.
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(giv_amt);
                cols.Add(sum_amt);
                cols.Add(profit_amt);
                cols.Add(profit_rate);
            }

            //拥有进货价权限，可查看库存金额
            if (priceGrants.Contains(Domain.Admin.Contract.PriceGrantType.NottingPrice))
            {
                // With both SalePrice and NottingPrice the grid still gets all seven columns, but
                // stock_cost_amt is appended last; its orderIndex of 16 is unchanged. An operator
                // with none of the three grants gets none of these columns.
                cols.Add(stock_cost_amt);
            }
        }
    }
}
