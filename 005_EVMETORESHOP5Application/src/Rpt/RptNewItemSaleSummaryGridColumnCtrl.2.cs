using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Adds the price columns of the new-item sales grid according to the operator's price rights.
    /// </summary>
    public class RptNewItemSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// Columns are appended after the base handling, at fixed orderIndex 3 to 8.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            var operGrantSrv = new OperGrantService();

            t_sys_grid_column_setting so_srpAmt = new t_sys_grid_column_setting
            {
                flag = "RptNewItemSaleSummary",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            t_sys_grid_column_setting avgc_srpAmt = new t_sys_grid_column_setting
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_sale_price",
                title = "平均售价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting
            {
                flag = "RptNewItemSaleSummary",
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // avg_rate is a ratio, so it uses the percent formatter while the other columns use
            // amount.
            t_sys_grid_column_setting avg_rate = new t_sys_grid_column_setting
            {
                flag = "RptNewItemSaleSummary",
                field = "avg_rate",
                title = "毛利率",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // ViewAll adds all six columns. Otherwise ViewSRP adds the three sale-price columns
            // and ViewCostPrice adds cost, profit and rate. Holding both gives all six, and
            // holding neither adds none.
            List<PriceGrantType> grants = operGrantSrv.GetPriceRights(operId);
            if (grants.Contains(PriceGrantType.ViewAll))
            {
                cols.Add(so_srpAmt);
                cols.Add(avgc_srpAmt);
                cols.Add(so_amt);
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(avg_rate);
            }
            else
            {
                if (grants.Contains(PriceGrantType.ViewSRP))
                {
                    cols.Add(so_srpAmt);
                    cols.Add(avgc_srpAmt);
                    cols.Add(so_amt);
                }
                if (grants.Contains(PriceGrantType.ViewCostPrice))
                {
                    cols.Add(avg_cost_amt);
                    cols.Add(avg_profit_amt);
                    cols.Add(avg_rate);
                }

            }
        }


    }
}
