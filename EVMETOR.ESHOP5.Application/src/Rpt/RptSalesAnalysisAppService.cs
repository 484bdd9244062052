/*
 * Builds the branch sales analysis report: a SQL query over RptSalesAnalysis left-joined to
 * RptCommen, filtered by request conditions and the caller's branch grant, plus a stored procedure
 * call, a sum expression and a default sort. GetSqlString and GetParams apply the same test to
 * each condition, so every @name placed in the WHERE text gets a matching parameter.
 * GetGrantBranch supplies the branch scope that decides which branch filter is appended.
 * RptSalesAnalysisGridColumnCtrl adds the amount columns to the grid only as far as the operator's
 * price rights allow.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    #region DTO

    /// <summary>
    /// One report row; the property names match the selected column names one for one.
    /// </summary>
    public class RptSalesAnalysisDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? month_sale_amt { get; set; }
        public decimal? month_avg_profitamt { get; set; }
        public decimal? month_ao_amt { get; set; }
        public decimal? month_profitamt { get; set; }
        public decimal? year_saleamt { get; set; }
        public decimal? year_aim { get; set; }
        public decimal? have_percent { get; set; }
    }

    #endregion
    public class RptSalesAnalysisAppService : BaseReportAppService<RptSalesAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();

            // {0} receives either the full WHERE clause or an empty string. The join compares the
            // first four characters of query_month with query_year, so a yyyy-MM month such as the
            // DateTime.Now.ToString("yyyy-MM") default elsewhere matches its four-digit year.
            sbSql.Append(@"SELECT A.branch_no,branch_name,
	                           stock_amt,
	                           month_sale_amt ,month_avg_profitamt,month_ao_amt,month_profitamt,
	                          year_saleamt,year_aim,have_percent
                        FROM RptSalesAnalysis A left join RptCommen B on A.branch_no=B.branch_no and left(a.query_month,4)=b.query_year
                        {0} ");

            // Every fragment starts with " AND" so it can follow the "Where 1=1" prefix added at
            // the end.
            StringBuilder sbCondition = new StringBuilder();
            // The month filter applies only when the key exists and its trimmed value is
            // non-empty; GetParams uses the same test to add @query_month.
            if (conditions.ContainsKey("query_month") && !string.IsNullOrEmpty(conditions["query_month"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND A.query_month=@query_month");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Combined with the "%" that GetParams appends, this is a prefix match: "0012"
                // matches both "0012" and "001201".
                sbCondition.Append(" AND A.branch_no like @branch_no");
            }

            // The returned scope is inserted into the SQL as literal text rather than as a
            // parameter, so its exact format (a single value, or a comma list for the IN case)
            // determines the clause that is generated.
            string belongBranchNo = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch filter at all, so only the month and branch_no
            // conditions can narrow its rows.
            if (currentOperId != "1001") // 默认管理员，无需权限控制
            {
                if (currentBranchNo != "0000") //不是总部
                {
                    if (!string.IsNullOrEmpty(belongBranchNo))
                    {
                        // A branch header sees rows whose first four characters name a branch
                        // under this header, plus its own branch when that branch has trade_type
                        // '1'; any other branch sees only its own four-character prefix.
                        if (this.IsBranchHeader(currentBranchNo)) // 总代理
                            sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + belongBranchNo + " or (trade_type = '1' and branch_no =" + belongBranchNo + ") )");
                        else   //分店查询
                            sbCondition.Append(" AND left(a.branch_no,4)=" + belongBranchNo);
                    }
                    else
                    {
                        // An empty grant adds a false condition, so the report returns no rows
                        // instead of every branch.
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)// 总部并且为切换大区,
                {
                    if (!string.IsNullOrEmpty(belongBranchNo))
                    {
                        sbCondition.Append(" AND left(a.branch_no,4) IN(" + belongBranchNo + ")");
                        sbCondition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000") //总部
                {
                    if (!string.IsNullOrEmpty(belongBranchNo))
                    {
                        // 单体分店跟做联营的不显示
                        sbCondition.Append(" AND left(a.branch_no,4) " +
                                                    "NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbCondition.Append(" AND 1=2");
                    }
                }
            }

            // The WHERE keyword is emitted only when some fragment was appended, e.g. operator
            // 1001 with no month or branch_no gives the bare join.
            string whereSql = sbCondition.Length > 0 ? string.Format("Where 1=1 {0}", sbCondition.ToString()) : "";
            string sql = string.Format(sbSql.ToString(), whereSql);
            return sql;
        }

        protected override string GetSPSqlString()
        {
            // The @create_month value is supplied by GetSPParams.
            return "exec sp_RptSalesAnalysis @create_month";
        }

        protected override string GetSumSqlString()
        {
            // Six amount columns are summed; year_aim and have_percent have no total.
            return @"SUM(stock_amt) AS stock_amt,SUM(month_sale_amt) AS month_sale_amt,SUM(month_avg_profitamt) AS month_avg_profitamt,SUM(month_ao_amt) AS month_ao_amt,SUM(month_profitamt) AS month_profitamt,SUM(year_saleamt) AS year_saleamt";
        }

        protected override string GetDefaultSort()
        {
            // branch_no also appears unqualified in the select list as A.branch_no.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("query_month") && !string.IsNullOrEmpty(conditions["query_month"].ToObject<string>().Trim()))
            {
                // The outer check has already confirmed the key, so the value is always the
                // request's query_month and the current-month fallback is never reached.
                parameters.Add(new SqlParameter("@query_month", conditions.Keys.Contains("query_month") ? conditions["query_month"].ToObject<string>() : DateTime.Now.ToString("yyyy-MM")));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the LIKE in GetSqlString into a starts-with match.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>() + "%"));
            }

            return parameters;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            string belongBranchNo = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // create_month falls back to the current month in yyyy-MM form only when the key is
            // absent; a present but blank value is passed through unchanged.
            listParams.Add(new SqlParameter("@create_month", conditions.Keys.Contains("create_month") ? conditions["create_month"].ToObject<string>() : DateTime.Now.ToString("yyyy-MM")));
            return listParams;
        }
    }

    #region 表格控制显示
    /// <summary>
    /// Extends the grid columns that the base class sets up with the report's money columns,
    /// depending on price rights.
    /// </summary>
    public class RptSalesAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base columns are processed first; the money columns are only appended after
            // them.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService service = new OperGrantService();
            // All six definitions share width, alignment and print settings and differ in field,
            // title, orderIndex and formatter; have_percent alone uses "percent". No column here
            // uses orderIndex 5 or 8.
            Entity.t_sys_grid_column_setting stock_amt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSalesAnalysis",
                field = "stock_amt",
                title = "库存金额",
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
                orderIndex = 2,
                operId = ""
            };
            Entity.t_sys_grid_column_setting month_sale_amt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSalesAnalysis",
                field = "month_sale_amt",
                title = "月销售金额",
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
                orderIndex = 3,
                operId = ""
            };
            Entity.t_sys_grid_column_setting month_avg_profitamt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSalesAnalysis",
                field = "month_avg_profitamt",
                title = "月销售毛利",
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
                orderIndex = 4,
                operId = ""
            };
            Entity.t_sys_grid_column_setting month_profitamt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSalesAnalysis",
                field = "month_profitamt",
                title = "月净利",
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
                orderIndex = 6,
                operId = ""
            };
            Entity.t_sys_grid_column_setting year_saleamt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSalesAnalysis",
                field = "year_saleamt",
                title = "年销售金额",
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
                orderIndex = 7,
                operId = ""
            };
            Entity.t_sys_grid_column_setting have_percent = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSalesAnalysis",
                field = "have_percent",
                title = "完成率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            // Full rights add all six columns and return at once, so the Sale and Cost checks
            // below cannot add any column a second time.
            List<PriceGrantType> pirces = service.GetPriceRights(operId);
            if (pirces.Contains(PriceGrantType.All))
            {
                cols.Add(stock_amt);
                cols.Add(month_sale_amt);
                cols.Add(month_avg_profitamt);
                cols.Add(month_profitamt);
                cols.Add(year_saleamt);
                cols.Add(have_percent);

                return;
            }

            // The Sale and Cost checks are independent: an operator with both gets all six
            // columns, sale ones first, and an operator with neither gets none of them.
            if (pirces.Contains(PriceGrantType.Sale))
            {
                cols.Add(month_sale_amt);
                cols.Add(year_saleamt);
                cols.Add(have_percent);
            }

            if (pirces.Contains(PriceGrantType.Cost))
            {
                cols.Add(stock_amt);
                cols.Add(month_avg_profitamt);
                cols.Add(month_profitamt);
            }
        }
    }


    #endregion
}
