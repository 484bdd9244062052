/*
 * Builds a discount report over sale flow rows, with one row per four-character branch prefix,
 * cashier and day, and keeps only groups with a nonzero price discount or give amount.
 * GetSqlString puts a WHERE clause into the query, built from the request conditions and the
 * operator's branch scope. GetParams supplies the matching named parameters for the same condition
 * keys and tests them the same way, so every placeholder added to the SQL gets a value.
 * GetSumSqlString and GetDefaultSort give the base report class its totals and ordering, and
 * RptCashierDiscountDTO mirrors the result columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCashierDiscountAppService : BaseReportAppService<RptCashierDiscountDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 
            // The rows are grouped by LEFT(branch_no, 4), operator and oper_date cut to yyyy-mm-dd
            // by style 121. Sell way B negates quantity. For example, returning 2 items at source
            // 10 and sale 8 gives source_amt -20, real_amt -16 and pre_amt -4. Sell way C counts
            // only toward give_amt. string.Format fills {0}, so any literal brace added to this
            // text must be doubled.
            const string strSql = @" 
SELECT  aa.branch_no ,
        aa.branch_name ,
        aa.oper_id ,
        aa.oper_name ,
        aa.oper_date ,
        aa.source_amt ,
        aa.real_amt ,
        aa.pre_amt ,
        aa.give_amt
FROM    ( SELECT    branch_no = LEFT(branch_no, 4) ,
                    branch_name = dbo.fn_get_branch_name(LEFT(branch_no, 4)) ,
                    oper_id ,
                    oper_name = dbo.fn_get_oper_name(oper_id) ,
                    oper_date = CONVERT(VARCHAR(10), oper_date, 121) ,
                    source_amt = SUM(source_price * ( CASE sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )) ,
                    real_amt = SUM(sale_price * ( CASE sell_way WHEN 'B' THEN ( -1 ) * sale_qnty ELSE sale_qnty END )) ,
                    pre_amt = SUM(CASE sell_way
                                    WHEN 'A' THEN sale_qnty * ( source_price - sale_price )
                                    WHEN 'B' THEN ( -1 ) * sale_qnty * ( source_price - sale_price )
                                    ELSE 0
                                  END) ,
                    give_amt = SUM(CASE sell_way WHEN 'C' THEN sale_qnty * ( source_price - sale_price ) ELSE 0 END)
          FROM      t_rm_saleflow
          {0}
          GROUP BY  LEFT(branch_no, 4) , oper_id ,CONVERT(VARCHAR(10), oper_date, 121)) aa
WHERE   ( aa.pre_amt <> 0 OR aa.give_amt <> 0 )";
            // Every clause starts with AND so it can follow the WHERE 1=1 prefix. A key that is
            // present but blank adds nothing here and no parameter in GetParams.
            StringBuilder filter = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE together with the trailing % appended in GetParams makes branch and
                // operator values match as prefixes.
                filter.Append(" AND left(t_rm_saleflow.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_saleflow.oper_id LIKE @oper_id");
            }
            // The granted scope is pasted into the SQL text below. In the area case it must
            // already be a valid IN list body.
            string opeMangerBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips all scope filtering, so only the request conditions limit the
            // rows.
            if (currentOperId != "1001")
            {
                // For a branch login, a header branch sees the branches it heads, plus the granted
                // branch itself when that branch's trade_type is 1. Any other branch sees only the
                // granted branch. An empty grant appends 1=2, which returns no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(opeMangerBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + opeMangerBranch + " or (trade_type = '1' and branch_no =" + opeMangerBranch + ") )");
                        }
                        else
                        {
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4)=" + opeMangerBranch);
                        }
                    }
                    else
                    {
                        filter.Append(" AND 1=2");
                    }
                }
                else
                {
                    // For a head-office area login, rows are limited to the granted branch list,
                    // and trade_type 1 branches are excluded even if granted.
                    if (currentBranchNo == "0000" && isAreaLogin!= false)//管辖大区
                    {
                        if (!string.IsNullOrEmpty(opeMangerBranch))
                        {
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + opeMangerBranch + ")");
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            filter.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")//总部帐号
                    {
                        // For a plain head-office login, the grant is only checked for emptiness.
                        // Rows come from branches headed by 0000 that are not trade_type 1.
                        if (!string.IsNullOrEmpty(opeMangerBranch))
                        {
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            filter.Append(" AND 1=2");
                        }
                    }
                }
            }
            // With no conditions and operator 1001, the filter stays empty and the query runs
            // without a WHERE.
            var where = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            var returnSql = string.Format(strSql, where);
            return returnSql;
        }

        /// <summary>
        /// Totals reuse the inner column aliases, so the summed names match the DTO properties.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(source_amt) AS source_amt,SUM(real_amt) AS real_amt,SUM(pre_amt) AS pre_amt,SUM(give_amt) AS give_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            // This must stay the same test as the one in GetSqlString, or @beginDate would be
            // referenced without a value or supplied unused.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback applies only when the conversion gives no value.
                DateTime date1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    date1 = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", date1));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one. Otherwise the day is stretched to 23:59:59, so a midnight end date
                    // still includes that whole day's sales.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        date1 = time.Value;
                    }
                    else
                    {
                        date1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", date1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the entered branch number into a prefix match against
                // LEFT(branch_no, 4).
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            return result;
        }
    }

    /// <summary>
    /// Property names equal the SQL column aliases. The amounts are nullable decimals.
    /// </summary>
    public class RptCashierDiscountDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// This holds the yyyy-mm-dd text produced by CONVERT in the query rather than a DateTime.
        /// </summary>
        public string oper_date { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? pre_amt { get; set; }
        public decimal? give_amt { get; set; }
    }
}
