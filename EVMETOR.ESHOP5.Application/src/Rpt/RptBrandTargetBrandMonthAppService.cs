/*
 * Produces the monthly brand target report by taking the yearly brand service's row SQL and
 * rewriting it, while supplying its own totals, sort and parameters. Because the SQL text is
 * shared, its parameters keep the same names as the yearly service: @code_id and @year_month.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
        public class RptBrandTargetBrandMonthAppService : BaseReportAppService<RptBrandTargetBrandMonthDTO>
        {
        /// <summary>
        /// 行查询：年度品牌目标的查询按月取：实绩取 oper_date 前 7 位，目标取 time_type 0，与类别目标的年、月报表之别相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A fresh yearly service instance supplies the SQL. Replace needs each fragment to
            // match that text exactly, spacing and quotes included, and otherwise leaves it
            // unchanged. After the rewrite, actual figures group on the first 7 characters of
            // oper_date instead of 4, so year_month values must match that longer prefix.
            return new RptBrandTargetBrandYearAppService().RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                .Replace("left(d.oper_date,4)", "left(d.oper_date,7)").Replace("t.time_type='1'", "t.time_type='0'");
        }

        protected override string GetSumSqlString()
        {
            return "sum(target_sale_amt) as target_sale_amt,sum(sale_amt) as sale_amt,sum(target_profit_amt) as target_profit_amt,sum(profit_amt) as profit_amt ";
        }
        protected override string GetDefaultSort()
            {
                return "code_id";
            }

            protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime?time)
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                // The brand filter arrives as item_brand but is bound as @code_id, with no
                // wildcard added.
                if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    sqlParameters.Add(new SqlParameter("@code_id", conditions["item_brand"].ToObject<string>().Trim()));
                }
                if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
                {
                    sqlParameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
                }
            return sqlParameters;
            }
        }
}
