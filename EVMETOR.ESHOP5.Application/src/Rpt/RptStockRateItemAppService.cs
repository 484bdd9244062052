/*
 * Builds a monthly sales and stock-turnover report with one row per branch and item. GetSqlString
 * adds optional month and branch filters plus branch and brand grant clauses, then passes them to
 * RptStockRateSql.Build. GetParams must add a parameter for exactly the same conditions, and both
 * use the same test for that. GetSumSqlString supplies an aggregate select list and GetDefaultSort
 * the row order. The grid column controller appends price-sensitive columns to the operator's
 * grid, based on the operator's price rights.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockRateItemAppService : BaseReportAppService<RptStockRateItemDTO>
    {
        /// <summary>
        /// 行查询：按门店、商品的月销售与库存周转，条件与 GetParams 相同，限定授权门店与品牌
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string where = string.Empty;
            // A missing key and a blank or whitespace-only value are treated alike, and no clause
            // is added. The month parameter gets no wildcard, so it must match the six-character
            // converted date unless the caller puts wildcards in the value.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                where += " AND (convert(varchar(6),a.oper_date) like @month)";
            }
            // This is a prefix match, because GetParams appends '%'. For example, "01" matches
            // branches "01", "0101" and "0199".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where += " AND a.branch_no like @branch_no";
            }
            // Grant clauses come after the user filters. The aliases "a" (branch) and "b" (brand)
            // must match the aliases in the SQL that Build produces.
            return RptStockRateSql.Build(true, where
                + GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
        }

        protected override string GetSumSqlString()
        {
            // The average sale price is total amount divided by total quantity. For example, 300 /
            // 20 gives 15. It is forced to 0 when either sum is zero, so the SQL never divides by
            // zero.
            return @"(case  when SUM(sale_amt)=0 or SUM(sale_qty)=0 then 0 else SUM(sale_amt)/SUM(sale_qty) end) AS c_sale_avgamt,SUM(in_qty) AS in_qty,SUM(cost_amt) AS cost_amt,
SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch, then by item within each branch.
            return "branch_no , item_no";
        }

        /// <summary>
        /// time is not used. Each parameter is added under the same condition that GetSqlString
        /// uses to add its clause, so every placeholder gets a value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ll = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                ll.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            return ll;
        }
    }
    /// <summary>
    /// Each property receives the result column of the same name. The numeric fields are nullable
    /// decimals so they can hold NULL values.
    /// </summary>
    public class RptStockRateItemDTO:BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? c_zj_stock { get; set; }
        public decimal? in_qty { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? c_velocity { get; set; }
        public decimal? c_avg_amt { get; set; }
        public decimal? c_sale_avgamt { get; set; }
        public decimal? c_zj { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
    }

    public class  RptStockRateItemGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs first. Every new column below copies the flag of cols[0],
            // so cols must be non-empty or indexing throws.
            base.DealColumnsWithOperRights(operId, cols);
            var service = new Domain.Admin.Implement.OperGrantService();
            // orderIndex places each added column among the existing ones. Here c_velocity sits at
            // 4, c_sale_avgamt at 8, c_zj at 10, cost_amt at 15, sale_amt at 16 and c_avg_amt at
            // 18.
            var c_velocity = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "c_velocity",
                title = "分店库存周转率",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            var c_avg_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "c_avg_amt",
                title = "本月平均库存金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            var c_sale_avgamt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "c_sale_avgamt",
                title = "平均销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            var c_zj = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "c_zj",
                title = "单品周转率",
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
                orderIndex = 10,
                operId = ""
            };

            var cost_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "cost_amt",
                title = "总销售成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            var sale_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // ShowAll adds every price column and returns at once, so the later checks never run
            // for it.
            var rights = service.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.ShowAll))//看全部
            {
                // The branch turnover column is left out of the grid whose trimmed flag is
                // "RptStockRateItemAllBranch".
                if (cols[0].flag.Trim() != "RptStockRateItemAllBranch")
                    cols.Add(c_velocity);
                cols.Add(c_avg_amt);
                cols.Add(c_sale_avgamt);
                cols.Add(c_zj);
                cols.Add(cost_amt);
                cols.Add(sale_amt);
                return;
            }
            // The sale and cost checks are independent. With both rights the result has all six
            // columns, with only ShowSaleOnly everything except cost_amt, and with neither right
            // no price column at all.
            if(rights.Contains(PriceGrantType.ShowSaleOnly))//只看销售
            {
                if (cols[0].flag.Trim() != "RptStockRateItemAllBranch")
                    cols.Add(c_velocity);
                cols.Add(c_avg_amt);
                cols.Add(c_sale_avgamt);
                cols.Add(c_zj);
                cols.Add(sale_amt);
            }
            if (rights.Contains(PriceGrantType.ShowCostOnly))//只看成本
            {
                cols.Add(cost_amt);
            }
        }
    }
}
