/*
 * Builds a commission report for the report base class from four overrides: the detail query with
 * optional filters, the totals column list, the default sort and the query parameters.
 * GetSqlString and GetParams test the same three condition keys in the same way, so each
 * placeholder the query gains has a matching parameter. Rows map onto RptSaleManDeductDetailDTO by
 * column name.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Salespeople's monthly commission detail report, with totals of current_sum, deduct_num and
    /// deduct_amt.
    /// </summary>
    public class RptSaleManDeductDetailAppService : BaseReportAppService<RptSaleManDeductDetailDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The LEFT JOINs keep every result row even when no salesperson or commission type
            // matches, leaving sale_name or deduct_name null. Each CASE turns a stored code into a
            // display label: ladder_flag '0' gets one label and any other value, NULL included,
            // gets the other; deduct_way '0' and '1' get their own labels and anything else gets a
            // third.
            var mysql = @" 
              SELECT a.sale_id,a.month_date,a.deduct_no,
                     (CASE a.ladder_flag WHEN '0' THEN '否' ELSE '是' END) AS ladder_flag,a.start_goal,a.end_goal,
                     (CASE deduct_way WHEN '0' THEN '按每会员提成金额' WHEN '1' THEN '按每会员提成比率' ELSE '固定金额' end) AS deduct_way,
                     a.current_sum,a.deduct_num,a.deduct_rate,a.deduct_amt,b.sale_name,c.deduct_name
                     FROM t_vip_saleman_deduct_result a 
                     LEFT JOIN t_rm_saleman b ON a.sale_id=b.sale_id
                     LEFT JOIN t_vip_saleman_deduct_type c ON a.deduct_no = c.deduct_no 
            {0}";
            var queryString = new StringBuilder();

            // A key whose value is empty or only whitespace adds no filter, e.g. "  " is skipped.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
                queryString.Append(" AND a.month_date = @date ");

            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
                queryString.Append(" AND a.sale_id like @sale_id ");

            if (conditions.ContainsKey("deduct_no") && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
                queryString.Append(" AND a.deduct_no like @deduct_no");

            // WHERE is added only when at least one filter is present, because the base query has
            // none of its own.
            string strWhere = queryString.Length > 0 ? string.Format(" WHERE 1=1 {0}", queryString.ToString()) : "";
            // The {0} placeholder is replaced by either the WHERE clause or an empty string.
            string strSql = string.Format(mysql, strWhere);
            return strSql;
        }


        protected override string GetSumSqlString()
        {
            // Column list for the totals row; the names match the detail columns so the sums line
            // up with them.
            string strSql = @"SUM(current_sum) AS current_sum,SUM(deduct_num) AS deduct_num,
                     SUM(deduct_amt) AS deduct_amt";
            return strSql;
        }
        protected override string GetDefaultSort()
        {
            // Ascending by salesperson id.
            return "sale_id asc";

        }


        /// <summary>
        /// Must test each key exactly as GetSqlString does; otherwise the query could name a
        /// placeholder with no parameter, or receive a parameter it never uses.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // month_date is compared exactly with the untrimmed input string, so its format
                // has to match the stored value.
                string date = conditions["date"].ToObject<string>();
                list.Add(new SqlParameter("@date", date));
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                // Salesperson id and commission number are prefix matches, e.g. "S1" becomes
                // "S1%".
                list.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("deduct_no") && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@deduct_no", conditions["deduct_no"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }
    }
    /// <summary>
    /// Property names match the query's column aliases. ladder_flag and deduct_way are strings
    /// because the query returns labels, not codes.
    /// </summary>
    public class RptSaleManDeductDetailDTO : BaseReportDTO
    {
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string month_date { get; set; }
        public string deduct_no { get; set; }
        public string ladder_flag { get; set; }
        /// <summary>
        /// Nullable, so a NULL column value maps to null instead of failing.
        /// </summary>
        public Decimal? start_goal { get; set; }
        public Decimal? end_goal { get; set; }
        public string deduct_way { get; set; }
        public Decimal? current_sum { get; set; }
        public Decimal? deduct_num { get; set; }

        public Decimal? deduct_rate { get; set; }

        public Decimal? deduct_amt { get; set; }

        /// <summary>
        /// Null when the commission number has no matching type row.
        /// </summary>
        public string deduct_name { get; set; }
    }
}
