/*
 * Defines the row shape for a supplier sales-ranking summary and a grid column controller for it.
 * The controller appends amount, share, cost, profit and margin columns according to the
 * operator's price rights. Each appended column takes its flag from the first column already in
 * the grid. Sale-side and cost-side columns are granted separately.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Each property receives the result column of the same name. The *_rate fields are shown with
    /// the percent formatter.
    /// </summary>
    public class RptSupplierSaleRankingSumDTO : BaseReportDTO
    {
        public string main_supcust { get; set; }
        public string sup_name { get; set; }
        public string sale_wayname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? avg_cost_amt { get; set; }
        public decimal? avg_profitamt { get; set; }
        public decimal? avg_rate { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? sale_amt_rate { get; set; }
        
    }

    public class RptSupplierSaleRankingGridColumnCtrl : EVMETOR.ESHOP5.Application.BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs first. cols must contain at least one column, because every
            // new column copies cols[0].flag.
            base.DealColumnsWithOperRights(operId, cols);
            var service = new Domain.Admin.Implement.OperGrantService();
             
            // sale_amt and sale_amt_rate both use orderIndex 3, and avg_cost_amt and avg_profitamt
            // both use 5. Their relative order therefore depends on how equal indexes are handled
            // when the grid is sorted.
            var sale_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            var sale_amt_rate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt_rate",
                title = "金额占比",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            var avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            var avg_profitamt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_profitamt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            var avg_rate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_rate",
                title = "毛利率",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            // ShowAll appends every column and returns, so the later checks are skipped.
            var rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.ShowAll))//看全部
            {
                cols.Add(sale_amt);
                cols.Add(sale_amt_rate);
                // The comparison is exact and untrimmed. Sales cost only appears in the grid
                // flagged exactly "RptSupplierSaleRankingSum".
                if (cols[0].flag == "RptSupplierSaleRankingSum")
                    cols.Add(avg_cost_amt);
                cols.Add(avg_profitamt);
                cols.Add(avg_rate); 
                return;
            }
            // Sale-only rights add the amount and its share.
            if(rights.Contains(PriceGrantType.ShowSaleOnly))//只看销售
            {
                cols.Add(sale_amt);
                cols.Add(sale_amt_rate);
            }
            // Cost-only rights add cost, profit and margin, so profit and margin count as
            // cost-side data. An operator with both rights gets the same set as ShowAll, and one
            // with neither gets no price columns.
            if (rights.Contains(PriceGrantType.ShowCostOnly))//只看成本
            { 
                if (cols[0].flag == "RptSupplierSaleRankingSum")
                    cols.Add(avg_cost_amt); 
                cols.Add(avg_profitamt);
                cols.Add(avg_rate); 
            }
        }
    }
}
