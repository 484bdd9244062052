/*
 * Builds a sales report summed by store class, store and till from daily sales summary rows.
 * GetParams turns the filter conditions into SQL parameters, and GetSqlString adds a WHERE clause
 * for each filter under the same key test, so the two must agree on condition keys and parameter
 * names. The inner query sums each group, and an outer select derives sum_qty, sum_amt and amt
 * from those sums. The sum list and group fields are handed to the base report class. Query runs
 * the base query and then, when subtotals are not wanted, drops rows marked 小计.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Sums by till and store. Besides the columns of the store-class report, it adds amt.
    /// </summary>
    public class RptSaleAnalysisCounterAppService : BaseGroupReportAppService<RptSaleAnalysisCounterDTO>
    {
        #region 表变量
        /// <summary>
        /// Returns the aggregate list used for total rows; it sums the derived sum_qty, sum_amt and
        /// amt columns of GetSqlString's result as well as the raw amounts.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The sum_amt and amt aliases must each match a key in GetSumDictionary. Keep both
            // lists in step.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,sum(amt) as amt";
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Each key is a result column and each value the aggregate for it; the ten entries
            // match the ten aliases in GetSumSqlString one for one.
            return new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") },
                { "amt", new SumExpression("SUM(amt)") }
            };
        }
        #endregion 表变量
        #region 表变量配置
        protected override List<string> GetGroupByFields()
        {
            // Rows are grouped by till, then by store. GetDefaultSort uses the same order.
            return new List<string> { "counter_id", "branch_no" };
        }
        /// <summary>
        /// No extra order-by fields are given; the list is empty rather than null.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            return new List<string> { };
        }
        #endregion 表变量配置
        #region SqlParameters
        /// <summary>
        /// A key that is missing, or whose value is blank after trimming, adds no parameter. Most
        /// text codes get a trailing % for prefix matching, so "A1" becomes "A1%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added only when GetSqlString adds a clause that uses it, under the
            // identical key and blank test, so a query never refers to a parameter that was not
            // supplied.
            var parameters = new List<SqlParameter>();
            #region 点击查询时,开始日期和结束日期为空时不传参数
            // A key that is present must hold a value that converts to a non-null string, because
            // Trim is called on the result.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //开始
                DateTime? resultTime1 = conditions["beginDate"].ToObject<DateTime?>();
                // Used when the text is not blank but converts to a null DateTime, so the lower
                // bound then admits every date from 1900-01-01.
                var dt1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (resultTime1 != null)
                {
                    dt1 = resultTime1.Value;
                }
                // Matched in GetSqlString as oper_date >= @beginDate, so the begin day is included
                // from midnight.
                parameters.Add(new SqlParameter("@beginDate", dt1));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Conversion runs only after the blank test, so an empty string never reaches
                // ToObject<DateTime?>.
                DateTime? resultTime = conditions["endDate"].ToObject<DateTime?>();
                // This fallback is used when the text is not blank but converts to a null
                // DateTime.
                var dt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (resultTime != null)
                {
                    // An end date of today or later, with a time given, ends at that time. Any
                    // other end date ends at 23:59:59 of that day.
                    if (DateTime.Compare(resultTime.Value, DateTime.Now.Date) >= 0 && time != null)//当天结束日期设置为当前时间
                    {
                        // time is used as given, so the end bound is the time passed in rather
                        // than the end of the chosen day.
                        dt = time.Value;
                    }
                    else
                    {
                        // For example, 2016-10-12 becomes 2016-10-12 23:59:59.
                        dt = resultTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                // Matched in GetSqlString as oper_date <= @endDate, which is why the end of day is
                // 23:59:59 rather than midnight.
                parameters.Add(new SqlParameter("@endDate", dt));
            }
            #endregion

            #region 固定参数 20151208
            // A store code such as "0101" becomes "0101%" and matches every store whose code
            // starts with it through the LIKE clause in GetSqlString.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            // Goods numbers are matched by prefix in the same way, against t_rm_daysum.item_no.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//商品编号
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
                // The till, season, outlet type and goods type are matched exactly, with no %
                // added.
                if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))//机台
                parameters.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim()));
            // brand_one_level_6bit is assigned only inside the brand branch below and is read only
            // there.
            string stock_query_many_sel, brand_one_level_6bit;
            // This setting is read once and used for both the class filter and the brand filter.
            // When the setting is absent, its value is "0".
            stock_query_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            // When the setting is "1", the class must match exactly. Any other value matches by
            // prefix.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//商品分类
                if (stock_query_many_sel == "1")//精确查询，一个分类
                {
                    // Without a %, the LIKE in GetSqlString compares against the full class code,
                    // so only that one class matches.
                    parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            // Uses the same blank test as the brand entry in GetSqlString's LIKE list, so
            // @item_brand is present exactly when the clause is.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // This second setting is read only when a brand filter is present.
                brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//一级品牌6位串查询
                // The brand is matched exactly if either setting is "1", with stock_query_many_sel
                // checked first. Only when both are not "1" is the % prefix form used.
                if (stock_query_many_sel == "1")//精确查询，一个分类
                {
                    // Exact form: the trimmed brand with no %, matching only the full code.
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (brand_one_level_6bit == "1")
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                else
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%")); //品牌
            }
            // Store class codes are matched by prefix against t_bd_branch_info.branch_clsno.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//门店分类
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            // The key is divOrganizationType but the parameter is @trade_type; GetSqlString uses
            // @trade_type under the same key test.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))//外联选择
                parameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            // The supplier code is matched by prefix against the item's main_supcust column.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))//供应商
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            // Goods group codes are matched by prefix against item_subno.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))//商品组
                parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            // Year codes are matched by prefix against year_no.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))//年份
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            // Matched with = in GetSqlString, so no % is added.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))//季节
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            // GetSqlString compares this with the listing date in style 23 text (yyyy-mm-dd), so
            // "2016-10" becomes "2016-10%" and matches any day of that month.
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))//上市年月
                parameters.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            // No % is added, though GetSqlString compares this with LIKE, so the value matches in
            // full rather than as a prefix.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))//商品类型
                parameters.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            // This runs after every filter above, so it sees the full parameter list built so far.
            FilterExactQueryFields(conditions, parameters);
            #endregion
            // The list may be empty when no filter is given; GetSqlString then adds no filter
            // clauses of its own.
            return parameters;
        }
        #endregion
        #region 报表排序配置
        protected override string GetDefaultSort()
        {
            // Same columns and order as GetGroupByFields.
            return "counter_id,branch_no";
        }
        #endregion 报表排序配置

        /// <summary>
        /// 行查询：同门店类别报表（RptSaleAnalysisClassL）取日汇总，按门店与柜组（门店价格的 counter_id）合计，
        /// amt 为销售+退货+赠送金额
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner select sums daily rows per group, and the outer select derives totals. For
            // example, sale_qty 10, ret_qty 2 and giv_qty 1 give sum_qty 9; sale_amt 100, ret_amt
            // 20 and giv_amt 5 give sum_amt 80 and amt 125. Net of tax, sale_amt 113 with no
            // returns and sale_tax 0.13 gives not_tax_amt 100 and tax_amt 13. The till comes from
            // the store price row keyed by the first four characters of the store code, so rows
            // with no price row group under a null counter_id. {0} receives the WHERE clause.
            const string sql = @"select cnt.*,
                               (cnt.sale_qty - cnt.ret_qty + cnt.giv_qty) as sum_qty,
                               (cnt.sale_amt - cnt.ret_amt ) as sum_amt,
                               (cnt.sale_amt + cnt.ret_amt + cnt.giv_amt) as amt
                        FROM
                        ( SELECT 
                               t_bd_branch_info.branch_clsno,
                               ba.branch_clsname,
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,
                               g.counter_id,
                               o.counter_name,
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                               isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt
                          FROM t_rm_daysum left join t_bd_item_info on t_rm_daysum.item_no = t_bd_item_info.item_no
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            left join t_pc_branch_price g on g.branch_no = left(t_rm_daysum.branch_no,4) and g.item_no = t_rm_daysum.item_no
                            left join t_rm_counter o on o.counter_id = g.counter_id
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,
                                g.counter_id,
                                o.counter_name
                        ) cnt";
            // Collects the filter clauses, each starting with AND so they can follow WHERE 1=1.
            StringBuilder builder = new StringBuilder();
            // Keyed exactly as in GetParams, which adds @beginDate under the same test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                builder.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                builder.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            // The till filter tests the counter_id taken from the store price row, not a column of
            // the daily summary.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
                builder.Append(" AND g.counter_id = @rm_counter ");
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                builder.Append(" AND t_bd_item_info.season_no = @season_id");
            // Keeps rows whose store code, cut to its first four characters, is a store code whose
            // trade_type equals @trade_type; a null store code becomes '' and matches only if ''
            // is in that set.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
                builder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            // 其余条件以 LIKE 比较（GetParams 按设置决定是否加 %）
            string[][] likes =
            {
                new[] { "branch_no", "t_rm_daysum.branch_no" }, new[] { "item_no", "t_rm_daysum.item_no" },
                new[] { "item_clsno", "t_bd_item_info.item_clsno" }, new[] { "item_brand", "t_bd_item_info.item_brand" },
                new[] { "branch_clsno", "t_bd_branch_info.branch_clsno" }, new[] { "supcust_no", "t_bd_item_info.main_supcust" },
                new[] { "item_subno", "t_bd_item_info.item_subno" }, new[] { "year_no", "t_bd_item_info.year_no" },
                new[] { "online_year", "CONVERT(VARCHAR(15), t_bd_item_info.newprod_tiem, 23)" }, new[] { "combine_sta", "t_bd_item_info.combine_sta" }
            };
            // Each pair is a condition key and the SQL expression it filters, and the key doubles
            // as the parameter name; for example item_no adds " AND t_rm_daysum.item_no LIKE
            // @item_no".
            foreach (string[] like in likes)
            {
                // The blank test must match the one in GetParams, or the clause would refer to a
                // parameter that was never added.
                if (conditions.ContainsKey(like[0]) && !string.IsNullOrEmpty(conditions[like[0]].ToObject<string>().Trim()))
                    builder.AppendFormat(" AND {0} LIKE @{1}", like[1], like[0]);
            }
            // Appends the clause GrantWhere returns for the current operator, store and area, with
            // the store column and item table passed in; it is appended even when no filter was
            // given.
            builder.Append(new RptProfitAnalysisBranchNoGroupAppService().GrantWhere("t_rm_daysum.branch_no", "t_bd_item_info", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            // When the builder is empty, no WHERE is inserted and every daily row is grouped.
            return string.Format(sql, builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder) : "");
        }
        #region Query
        /// <summary>
        /// Runs the base query with all arguments unchanged, then filters the returned rows.
        /// </summary>
        public override List<RptSaleAnalysisCounterDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,DateTime? time)
        {
            // Subtotal rows are removed after paging, so a page can come back shorter than
            // pageSize.
            var list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo,time);
            //注意：需要后台判断当前的条件是否符合带小计还是不带小计
            var hasSum = (object)conditions["hasSum"] == null || conditions["hasSum"].ToObject<string>() == "1";//是否带小计
            // The conditions must contain a hasSum key, since the indexer is used directly; a null
            // entry or "1" keeps subtotal rows, and any other value removes them.
            if (!hasSum)
            {
                // Subtotal rows carry 小计 in the store or store-class column. Both columns are
                // checked.
                list.RemoveAll(t => (t.branch_no != null && t.branch_no.Contains("小计")));
                // A row marked only in the store-class column is caught here after the
                // store-column pass.
                list.RemoveAll(t => (t.branch_clsno != null && t.branch_clsno.Contains("小计")));
            }
            return list;
        }
        #endregion
    }

    /// <summary>
    /// One report row: store, store class and till keys with their summed quantities and amounts.
    /// </summary>
    public class RptSaleAnalysisCounterDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? sale_qty { get; set; }//销售数量
        public decimal? sale_amt { get; set; }//销售金额
        public decimal? ret_qty { get; set; }//退货数量
        public decimal? ret_amt { get; set; }//退货金额
        public decimal? giv_qty { get; set; }//赠送数量
        public decimal? giv_amt { get; set; }//赠送金额
        public decimal? source_amt { get; set; }//商品原价金额
        /// <summary>
        /// Filled from the sum of dct_amount in GetSqlString.
        /// </summary>
        public decimal? pre_amt { get; set; }//有权限控制
        /// <summary>
        /// Derived as sale_qty minus ret_qty plus giv_qty.
        /// </summary>
        public decimal? sum_qty { get; set; }//数量小计
        /// <summary>
        /// Derived as sale_amt minus ret_amt, without gift amounts.
        /// </summary>
        public decimal? sum_amt { get; set; }//金额小计
        /// <summary>
        /// Sum of (sale_amt minus ret_amt) divided by one plus the item's sale_tax, with a null tax
        /// treated as zero.
        /// </summary>
        public decimal? not_tax_amt { get; set; }//20161012,不含税金额
        public decimal? tax_amt { get; set; }//20161012,税额
        /// <summary>
        /// Taken from the store price row joined on the first four characters of the store code.
        /// </summary>
        public string counter_id { get; set; }
        public string counter_name { get; set; }
        public decimal? amt { get; set; }//销售金额+退货金额+赠送金额
        public decimal? per { get; set; }//销售占比
    }

}
