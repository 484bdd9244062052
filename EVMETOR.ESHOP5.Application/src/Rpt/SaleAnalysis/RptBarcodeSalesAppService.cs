/*
 * Builds a barcode-level sales report from the front-end sale flow and decides which price-related
 * grid columns an operator may see. GetSqlString writes one filter clause for each non-blank
 * condition, then appends the clauses returned by GrantByBranch and GrantByBrand. GetParams must
 * add a parameter for each clause under the same non-blank test, or the SQL names a parameter that
 * is never supplied. Quantity and amount are each written once as SQL expressions and reused in
 * average price, profit and rate, so those columns always agree. RptBarcodeSalesColumnCtrl then
 * adds the price, amount and profit columns according to the operator's price rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt.SaleAnalysis
{
    /// <summary>
    /// Barcode-level sales report.
    /// </summary>
    public class RptBarcodeSalesAppService : BaseReportAppService<RptBarcodeSalesDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// The totals row sums the row aliases, so total profit is the sum of the per-row profits;
        /// no average price or rate is totalled. sale_qty and sale_num come from the same
        /// expression, so their totals are equal.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_profitamt) AS avg_profitamt,SUM(sale_num) AS sale_num";
        }
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 行查询：前台销售流水 t_rm_saleflow 按门店、条码（颜色、尺码）汇总（退货 B 为负，金额不计赠送 C），
        /// 柜组取门店商品价格的 counter_id，毛利按档案进价 price 计；条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each clause starts with " AND", which is why the SQL keeps "WHERE 1=1" in front of
            // the text collected here; an empty string leaves just that.
            string where = string.Empty;
            // Each pair is a condition key and the clause it switches on, and in every pair the
            // parameter name is the key with "@" in front. Adding a pair here needs a matching
            // branch in GetParams.
            foreach (var pair in new[] { new[] { "beginDate", " AND a.oper_date >= @beginDate" }, new[] { "endDate", " AND a.oper_date <= @endDate" },
                new[] { "branch_no", " AND a.branch_no like @branch_no" }, new[] { "rm_counter", " AND p.counter_id like @rm_counter" },
                new[] { "branch_area", " AND c.branch_clsno like @branch_area" }, new[] { "item_clsno", " AND b.item_clsno like @item_clsno" },
                new[] { "item_barcode", " AND a.item_barcode like @item_barcode" }, new[] { "year_no", " AND b.year_no like @year_no" },
                new[] { "season_id", " AND b.season_no = @season_id" } })
            {
                // A condition that is present but blank or whitespace-only writes no clause, and
                // GetParams then adds no parameter for it.
                if (conditions.ContainsKey(pair[0]) && !string.IsNullOrEmpty(conditions[pair[0]].ToObject<string>().Trim()))
                {
                    where += pair[1];
                }
            }
            where += GrantByBranch("a", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Net quantity: a sell_way B line counts negative and every other sell way counts
            // positive. For example, A 5 and B 2 give 3, and a C line of 1 would raise that to 4.
            const string qty = "sum(case a.sell_way when 'B' then -a.sale_qnty else a.sale_qnty end)";
            // Amount counts A as positive and B as negative; any other sell way adds 0. A C line
            // therefore raises quantity but not money, which lowers the average price.
            const string amt = "sum(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end)";
            // Branch codes are cut to four characters both for output and for the joins to branch
            // info and branch price, so sale rows whose codes share those four characters land in
            // one row. Names come from top 1 subqueries, so a missing code row gives a null name,
            // not a lost row. Profit is amount minus quantity times b.price, with a null price
            // taken as 0. For example, amount 300, quantity 3 and price 60 give profit 120, rate
            // 0.4 and average price 100. Zero quantity gives average price 0, and zero amount
            // gives rate 0.
            return @"SELECT a.item_no, b.item_name, b.item_subno, left(a.branch_no,4) as branch_no, c.branch_name,
                    p.counter_id, counter_name=(select top 1 counter_name from t_rm_counter where counter_id=p.counter_id),
                    b.item_clsno, item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_clsno=b.item_clsno),
                    b.item_brand, item_brandname=(select top 1 item_brandname from t_bd_item_brand where item_brand=b.item_brand),
                    a.item_barcode, bc.color_id, bc.size_id,
                    color_name=(select top 1 color_name from t_bd_color_code where color_id=bc.color_id),
                    size_name=(select top 1 size_name from t_bd_size_code where size_id=bc.size_id),
                    b.year_no, b.season_no, season_name=(select top 1 season_name from t_bd_season_code where season_id=b.season_no),
                    fabric_name=(select top 1 fabric_name from t_bd_fabric_code where fabric_id=b.fabric_no),
                    sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_no=b.main_supcust),
                    " + qty + " as sale_num, " + qty + " as sale_qty, " + amt + @" as sale_amt, b.price,
                    case when " + qty + " = 0 then 0 else " + amt + " / " + qty + @" end as avg_saleprice,
                    " + amt + " - " + qty + @" * isnull(b.price,0) as avg_profitamt,
                    case when " + amt + " = 0 then 0 else (" + amt + " - " + qty + " * isnull(b.price,0)) / " + amt + @" end as avg_rate
                FROM t_rm_saleflow a
                    inner join t_bd_item_info b on a.item_no = b.item_no
                    left join t_bd_item_barcode bc on bc.item_no = a.item_no and bc.item_barcode = a.item_barcode
                    left join t_bd_branch_info c on left(a.branch_no,4) = c.branch_no
                    left join t_pc_branch_price p on p.branch_no = left(a.branch_no,4) and p.item_no = a.item_no
                WHERE 1=1" + where + @"
                GROUP BY a.item_no, b.item_name, b.item_subno, left(a.branch_no,4), c.branch_name, p.counter_id, b.item_clsno, b.item_brand,
                    a.item_barcode, bc.color_id, bc.size_id, b.year_no, b.season_no, b.fabric_no, b.main_supcust, b.price";
        }
        /// <summary>
        /// Dates are sent as DateTime values; every code filter except season is sent as a prefix
        /// pattern.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> paramList = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that is given but not read as a date falls back to 1900-01-01, so
                // that bound filters nothing.
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                {
                    beginDate = begin.Value;
                }
                // The parameter is added even when the fallback date is used, because GetSqlString
                // wrote the clause under the same non-blank test.
                paramList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                // An end date that is given but not read as a date falls back to 9999-01-01, so
                // that bound filters nothing.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    // If the end date is today or later and a cut-off time is passed in, the
                    // cut-off time is used as the upper bound; otherwise the bound is moved to
                    // 23:59:59 of the end day, e.g. 2-Mar becomes 2-Mar 23:59:59.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        //修复结束日期大于当前操作结束清空以后，销售数据查询不到的BUG
                        endDate = time.Value;
                    }
                    else
                    {
                        // This assumes the end date has no time part. An end date of 2-Mar 12:00
                        // would become 3-Mar 11:59:59.
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Added whenever the condition is non-blank, matching the clause written in
                // GetSqlString.
                paramList.Add(new SqlParameter("@endDate", endDate));
            }

            // Prefix match on the full a.branch_no, e.g. "01" also matches "0105". The output
            // column shows only the first four characters.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // Filters on p.counter_id from the left-joined branch price row. With this filter set,
            // sale rows that have no branch price row give a null counter and drop out.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }

            // The branch area code is matched against c.branch_clsno, again as a prefix.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Barcode is a prefix match against the sale flow barcode, not the barcode table.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is an exact match: unlike the other codes, no "%" is appended.
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
    /// <summary>
    /// Right One shows the file purchase price, Three shows the average sale price and sales
    /// amount, and Two shows gross profit and its rate; All shows all five. A column is only added,
    /// so its orderIndex decides where it appears.
    /// </summary>
    public class RptBarcodeSalesColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Builds all five candidate columns on every call and adds only those the rights allow.
        /// Rights combine: for example, One with Two adds price, profit and rate, but not average
        /// price or sales amount. Existing entries in cols are left untouched.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var colPrice = new t_sys_grid_column_setting
            {
                flag = "RptBarcodeSales",
                field = "price",
                title = "档案进价",
                width = 130,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            var colAvgPrice = new t_sys_grid_column_setting
            {
                flag = "RptBarcodeSales",
                field = "avg_saleprice",
                title = "平均售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            var colSaleAmt = new t_sys_grid_column_setting
            {
                flag = "RptBarcodeSales",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            var colProfitAmt = new t_sys_grid_column_setting
            {
                flag = "RptBarcodeSales",
                field = "avg_profitamt",
                title = "毛利",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            // Unlike the four amount columns, the rate column has an empty formatter.
            var colRate = new t_sys_grid_column_setting
            {
                flag = "RptBarcodeSales",
                field = "avg_rate",
                title = "毛利率",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            // The operator's price rights come back as a list, so several rights can apply at
            // once.
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);
            // All adds every column and skips the per-right checks. Otherwise each right is tested
            // on its own, and the columns are appended in the order price, amount columns, profit
            // columns.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(colPrice);
                cols.Add(colAvgPrice);
                cols.Add(colSaleAmt);
                cols.Add(colProfitAmt);
                cols.Add(colRate);
            }
            else
            {
                if (priceRights.Contains(PriceGrantType.One))
                {
                    cols.Add(colPrice);
                }
                if (priceRights.Contains(PriceGrantType.Three))
                {
                    cols.Add(colAvgPrice);
                    cols.Add(colSaleAmt);
                }
                if (priceRights.Contains(PriceGrantType.Two))
                {
                    cols.Add(colProfitAmt);
                    cols.Add(colRate);
                }
            }
        }
    }
    /// <summary>
    /// Properties carry the aliases of the row query. branch_no holds the four-character cut code.
    /// </summary>
    public class RptBarcodeSalesDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string counter_id { get; set; }
        public string counter_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string fabric_name { get; set; }
        /// <summary>
        /// Net quantity, with returns negative; the query gives the same value under sale_qty.
        /// </summary>
        public decimal sale_num { get; set; }
        public decimal sale_amt { get; set; }
        /// <summary>
        /// The item file price, also the unit cost used for profit; it is 0 in the SQL arithmetic
        /// when null.
        /// </summary>
        public decimal price { get; set; }
        public decimal avg_saleprice { get; set; }
        public decimal avg_profitamt { get; set; }
        /// <summary>
        /// Profit as a fraction of sales amount, e.g. 0.4; it is 0 when the amount is 0.
        /// </summary>
        public decimal avg_rate { get; set; }
        public string sup_name { get; set; }
    }
}
