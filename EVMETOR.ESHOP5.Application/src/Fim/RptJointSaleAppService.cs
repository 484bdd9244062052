/*
 * Produces a consignment sales summary. GetSqlString turns the conditions dictionary into AND
 * clauses over front-end sale rows in t_im_flow, adds the permission clause from the profit
 * analysis service, and groups by branch, supplier, item and commission rate. GetParams builds the
 * SqlParameters for those clauses. Both methods use the same test, a key that is present with a
 * non-empty trimmed value, so each placeholder in the SQL gets exactly one parameter.
 * GetSumSqlString and GetDefaultSort name columns of the result set, so they must use its aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.DAL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Fim
{
   /// <summary>
   /// Consignment commission report. Only the totals, sort and parameters are defined here, and the
   /// SQL text comes from the base class. Parameter names must match the placeholders in that SQL.
   /// </summary>
   public class RptJointSaleAppService :  BaseReportAppService<RptJointSaleDTO>
    {  

      protected override string GetSumSqlString()
        {
            // The footer sums quantity, sales and commission. sup_ly_rate is a rate and is
            // deliberately not summed.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(rate_amt) AS rate_amt";
        }

        /// <summary>
        /// item_no is an alias in the row query, so this sort column exists in every result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 行查询：t_im_flow 的前台销售（PT/LP，退货 sale_way = 'B' 取负，同利润报表）按分店、供应商、商品与流水的联营扣率汇总；
        /// 条件同 GetParams，分店与商品权限同利润报表。提成金额与结算标志无规则可依，为空
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var where = new System.Text.StringBuilder();
            // This predicate matches the checks in GetParams key for key. If the two disagree, the
            // SQL can name a parameter that is never supplied.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) where.Append(" AND t_im_flow.oper_date >= @beginDate");
            if (has("endDate")) where.Append(" AND t_im_flow.oper_date <= @endDate");
            // GetParams adds a trailing "%" to the value, so this is a prefix match. For example,
            // "01" becomes "01%" and matches branch "0105".
            if (has("branch_no")) where.Append(" AND t_im_flow.branch_no LIKE @branch_no");
            if (has("item_clsno")) where.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            if (has("item_no")) where.Append(" AND t_im_flow.item_no LIKE @item_no");
            if (has("sup_no")) where.Append(" AND t_im_flow.supcust_no LIKE @sup_no");
            // Unlike the LIKE filters above, this is an exact comparison, and its parameter gets
            // no wildcard.
            if (has("sup_sale_way")) where.Append(" AND t_im_flow.sup_sale_way = @sup_sale_way");
            where.Append(new Rtm.RptProfitAnalysisBranchNoGroupAppService().GrantWhere("t_im_flow.branch_no", "t_bd_item_info", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            // Every clause in where starts with AND, so it attaches after the trans_no test.
            // Returns with sale_way B are negated, so a sale of 5 and a return of 2 give sale_qty
            // 3. Because sup_ly_rate is in the GROUP BY, one item sold at two rates gives two
            // rows. rate_amt and pay_flag are typed NULLs, so the SUM of rate_amt is NULL in SQL
            // Server.
            return string.Format(@"SELECT t_im_flow.branch_no, t_im_flow.supcust_no, MAX(t_bd_supcust_info.sup_name) AS supcust_name,
       t_im_flow.item_no, MAX(t_bd_item_info.item_name) AS item_name, MAX(t_bd_item_info.item_subno) AS item_subno, MAX(t_bd_item_info.item_size) AS item_size,
       SUM(CASE WHEN t_im_flow.sale_way = 'B' THEN -t_im_flow.real_qty ELSE t_im_flow.real_qty END) AS sale_qty,
       SUM(CASE WHEN t_im_flow.sale_way = 'B' THEN -t_im_flow.sheet_amt ELSE t_im_flow.sheet_amt END) AS sale_amt,
       t_im_flow.sup_ly_rate, CAST(NULL AS numeric(16,4)) AS rate_amt, CAST(NULL AS varchar(1)) AS pay_flag
FROM t_im_flow WITH(NOLOCK)
INNER JOIN t_bd_item_info WITH(NOLOCK) ON t_bd_item_info.item_no = t_im_flow.item_no
LEFT JOIN t_bd_supcust_info WITH(NOLOCK) ON t_bd_supcust_info.supcust_no = t_im_flow.supcust_no AND t_bd_supcust_info.supcust_flag = 'S'
WHERE (t_im_flow.trans_no = 'PT' OR t_im_flow.trans_no = 'LP') {0}
GROUP BY t_im_flow.branch_no, t_im_flow.supcust_no, t_im_flow.item_no, t_im_flow.sup_ly_rate", where);
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var startDate = conditions["beginDate"].ToObject<DateTime?>();
                // A date that is present but unreadable falls back to this early value, so it
                // excludes nothing.
                var beginDateValue = new DateTime(1900, 1, 1);
                if (startDate.HasValue)
                {
                    beginDateValue = startDate.Value;
                }
                paramsList.Add(new SqlParameter("@beginDate", beginDateValue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // An unreadable end date falls back to this far-future value, so the upper bound
                // then excludes nothing.
                var endDateValue = new DateTime(9999, 1, 1);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a query time is supplied, that time
                    // becomes the cutoff. Flow rows written after it are then left out.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateValue = time.Value;
                    }
                    else
                    {
                        // A past end day arrives as midnight. Adding 23:59:59 keeps that whole day
                        // inside the <= comparison.
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramsList.Add(new SqlParameter("@endDate", endDateValue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no, item_clsno, item_no and sup_no all get a trailing "%" for prefix LIKE
                // matching. sup_sale_way alone is passed as an exact value.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()+"%"));
            }

             // An empty or whitespace value skips the filter, so that query covers all sale ways.
             if (conditions.ContainsKey("sup_sale_way") && !string.IsNullOrEmpty(conditions["sup_sale_way"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_sale_way", conditions["sup_sale_way"].ToObject<string>().Trim()));
            }

            // Only the parameters whose clauses GetSqlString emitted are in this list. With no
            // conditions it is empty.
            return paramsList;
        }
    }
}
