/*
 * Builds the query for a salesperson commission report over t_vip_saleman_deduct_result, adding
 * the salesperson name and the commission type name through left joins. GetSqlString and GetParams
 * read the same three optional conditions, month, salesperson prefix and commission number prefix,
 * so every placeholder written into the SQL has a parameter. GetSumSqlString and GetDefaultSort
 * supply the totals expression and the default sort text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 导购提成分析表
    /// </summary>
    public class RptSaleManDeductSumAppService : BaseReportAppService<RptSaleManDeductSumDTO>
    {
        #region GetSqlString
        /// <summary>
        /// 取得查询 SQL
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            //导购提成分析表
            string body = @" 
              SELECT a.sale_id,a.month_date,a.deduct_no,
                     (CASE a.ladder_flag WHEN '0' THEN '否' ELSE '是' END) AS ladder_flag,
                     a.deduct_amt,b.sale_name,c.deduct_name
                     FROM t_vip_saleman_deduct_result a 
                     LEFT JOIN t_rm_saleman b ON a.sale_id=b.sale_id
                     LEFT JOIN t_vip_saleman_deduct_type c ON a.deduct_no = c.deduct_no
            {0}";


            // Filters are collected as AND clauses and placed behind WHERE 1=1, so the WHERE is
            // left out entirely when no condition is set.
            StringBuilder sb = new StringBuilder();

            // A condition counts only when its key exists and its trimmed text is non-empty. A
            // present key holding JSON null throws at Trim.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.month_date = @date ");
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.sale_id like @sale_id ");
            }
            if (conditions.ContainsKey("deduct_no") && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.deduct_no like @deduct_no");
            }
            string strWhere = (sb.Length > 0) ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // In the select, ladder_flag shows 否 for '0' and 是 for any other value, NULL included,
            // because NULL matches no WHEN.
            var sql = string.Format(body, strWhere);
            return sql;
        }
        #endregion

        protected override string GetSumSqlString()
        {
            // Aggregates only the commission amount, aliased back to the detail column name.
            return @"SUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sale_id asc";
        }

        /// <summary>
        /// Uses the same presence tests as GetSqlString. Changing one without the other leaves a
        /// placeholder without a value, or a parameter that nothing uses.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                string date = conditions["date"].ToObject<string>(); ;
                parameters.Add(new SqlParameter("@date", date));
            }
            if (conditions.ContainsKey("sale_id") && !string.IsNullOrEmpty(conditions["sale_id"].ToObject<string>().Trim()))
            {
                // This is a prefix match: input "S0" becomes "S0%" and matches S01, S02 and so on.
                // deduct_no works the same way.
                parameters.Add(new SqlParameter("@sale_id",conditions["sale_id"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("deduct_no") && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@deduct_no", conditions["deduct_no"].ToObject<string>().Trim()+"%"));
            }

            return parameters;
        }
    }
}
