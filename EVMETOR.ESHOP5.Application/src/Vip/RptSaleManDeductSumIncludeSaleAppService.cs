/*
 * Extends the commission report by joining, per salesperson and month, the total of that
 * salesperson's individual commissions from t_da_saleman_deduct_flow, and adds it to the recorded
 * commission. Filters follow the same pattern as the plain commission report: GetSqlString writes
 * a clause for each non-blank condition, and GetParams supplies the matching value.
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
    public class RptSaleManDeductSumIncludeSaleAppService : BaseReportAppService<RptSaleManDeductSumIncludeSaleDTO>
    {
        #region GetSqlString
        /// <summary>
        /// 取得查询 SQL
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //导购提成分析表
            string body = @" 
              SELECT a.sale_id,a.month_date,a.deduct_no,
                     a.deduct_amt,b.sale_name,c.deduct_name,ISNULL(t.sale_deduct_amt,0) as sale_deduct_amt,(ISNULL(a.deduct_amt,0)+ISNULL(t.sale_deduct_amt,0)) AS sum_deduct_amt
                     FROM t_vip_saleman_deduct_result a 
                     LEFT JOIN t_rm_saleman b ON a.sale_id=b.sale_id
                     LEFT JOIN t_vip_saleman_deduct_type c ON a.deduct_no = c.deduct_no
                     LEFT JOIN (SELECT sale_man AS sale_id,CONVERT(VARCHAR(7),oper_date) AS oper_date,SUM(isnull(deduct_amt,0)) AS sale_deduct_amt FROM 
                     t_da_saleman_deduct_flow GROUP BY sale_man,CONVERT(VARCHAR(7),oper_date)) AS t ON a.sale_id=t.sale_id AND a.month_date=t.oper_date
            {0}";


            // The grouped subquery sums flow rows by sale_man and by the first seven characters of
            // oper_date as text. It joins when that text equals month_date, so both must use the
            // same month format. Missing flow totals count as zero: deduct_amt 100 with no flow
            // rows gives sale_deduct_amt 0 and sum_deduct_amt 100.
            StringBuilder sb = new StringBuilder();

            // Each filter is added only for a present, non-blank condition. The clauses go behind
            // WHERE 1=1 so each can start with AND, and no WHERE is written when none apply.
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

            var sql = string.Format(body, strWhere);
            return sql;
        }
        #endregion

        protected override string GetSumSqlString()
        {
            // Three totals, each aliased to its detail column name. Because each row's
            // sum_deduct_amt is already the null-safe total of the other two, the summed
            // sum_deduct_amt equals the other two sums added together.
            return @"SUM(sale_deduct_amt) AS sale_deduct_amt,SUM(sum_deduct_amt) AS sum_deduct_amt,
                     SUM(deduct_amt) AS deduct_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sale_id asc";
        }

        /// <summary>
        /// Must mirror the presence tests in GetSqlString so each emitted placeholder gets a value.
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
                // Salesperson and commission number are prefix matches, so "D1" becomes "D1%".
                parameters.Add(new SqlParameter("@sale_id", conditions["sale_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("deduct_no") && !string.IsNullOrEmpty(conditions["deduct_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@deduct_no", conditions["deduct_no"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
