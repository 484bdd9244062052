/*
 * Lists the single stored-value records behind the per-branch totals report. It uses a UNION ALL
 * of the main select and the gift select, with the same optional conditions placed in both halves.
 * GetParams supplies the date, branch and operation-type values under the same tests GetSqlString
 * uses. The base service applies the sub_amt total and the flow_id sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Stored-value detail: one row per top-up or spend, plus an extra "赠送" row for each top-up
    /// whose consum_amt exceeds real_amt and that is not a reversal.
    /// </summary>
    public class RptSaveAndPayDetailAppService : BaseReportAppService<RptSaveAndPayDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // Top-ups show real_amt and spends show consum_amt, so a top-up of 100 paid 80 lists
            // 80 here and 20 in the gift row. A reversal (db_flag -1) is listed negative and, as in
            // the summary, has no gift row.
            sb.Append("SELECT flow_id,branch_no,dbo.fn_get_vip_name(card_id) as vip_name,");
            sb.Append("(case oper_type when '4' then '储值' when '5' then '消费' else ' ' end) as oper_type,");
            // db_flag -1 flips the sign. Any other value, NULL included, keeps it positive.
            sb.Append("flow_no,(case oper_type when '4' then real_amt else consum_amt end ) * (case when db_flag = -1 then -1 else 1 end) as sub_amt");
            sb.Append(" FROM t_rm_vip_savelist  ");
            sb.Append(" where (oper_type='4' or oper_type='5') and oper_des<>'换卡转入余额' {0}");
            sb.Append(" union all SELECT flow_id,branch_no,dbo.fn_get_vip_name(card_id) as vip_name,");
            sb.Append("'赠送' as oper_type,");
            // A union takes its column names from the first select, so this amount is still read
            // as sub_amt.
            sb.Append("flow_no,(consum_amt-real_amt) as sub_mat");
            sb.Append(" FROM t_rm_vip_savelist  ");
            // isnull(db_flag,1) treats a missing flag as not reversed, so such top-ups still get a
            // gift row.
            sb.Append(" where oper_type='4' and consum_amt-real_amt>0 and isnull(db_flag,1)<>-1 and oper_des<>'换卡转入余额' {1}");
            var strWhereSql = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND branch_no LIKE @branch_no");
            }
            // An oper_type filter of 5 removes every gift row, because gift rows come from top-up
            // records. A filter of 4 keeps them. The filter compares the stored code and not the
            // display label the query outputs.
            if (conditions.Keys.Contains("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND oper_type = @oper_type");
            }

            string strWhere = strWhereSql.Length > 0 ? strWhereSql.ToString() : "";
            // The same text fills both {0} and {1}, so both halves are filtered alike. The
            // placeholders are named, so one parameter list serves both.
            string strSql = string.Format(sb.ToString(), strWhere, strWhere);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(sub_amt) AS sub_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateTime = (DateTime)beginDate;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // Uses the same end-date rule as the per-branch totals report, so both list
                    // the same records for one request. Today or later ends at the supplied time
                    // when given, and earlier dates end at 23:59:59.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTime = (DateTime)time;
                    }
                    else
                    {
                        endDateTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.Keys.Contains("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_type", conditions["oper_type"].ToObject<string>().Trim()));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // A gift row carries the same flow_id as its top-up record.
            return "flow_id";
        }
    }
}
