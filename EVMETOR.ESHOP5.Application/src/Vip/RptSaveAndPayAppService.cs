/*
 * Totals member stored-value activity per branch from t_rm_vip_savelist. It gives top-ups
 * (oper_type 4), spends (oper_type 5), their difference and the gift part of top-ups, grouped by
 * branch and by branch trade type. GetSqlString puts optional date, branch and trade-type
 * conditions into slot {0}, and GetParams supplies their values under the same tests. Unlike the
 * other services in this document, no operator or branch-access limit is applied here.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveAndPayAppService : BaseReportAppService<RptSaveAndPayDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows with db_flag -1 count as negative, so a reversed top-up of 50 adds -50 to
            // save_amt. sub_amt is save minus pay. gif_amt counts consum_amt minus real_amt for
            // non-reversed top-ups only, so 100 credited for 80 paid gives 20. Rows with the
            // excluded oper_des value are skipped in every column.
            string sql = @"
            SELECT b.branch_no,dbo.fn_get_branch_name(b.branch_no) as branch_name,
            (case a.trade_type when '0' then '总部' when '3' then '自营店' when '8' then '加盟店' when '2' then '配送仓库' else '仓库' end) as trade_type,
            sum(case oper_type when '4' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end) else 0 end) as save_amt,sum(case oper_type when '5' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end) else 0 end) as pay_amt,
            sum((case oper_type when '4' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end) else 0 end)-(case oper_type when '5' then (case db_flag when '-1' then -1*b.consum_amt else b.consum_amt  end)  else 0 end)) as sub_amt,
             sum(case oper_type when '4' then (case db_flag when '-1' then 0 else b.consum_amt-b.real_amt end) else 0 end) as gif_amt
             FROM t_bd_branch_info a, t_rm_vip_savelist b
             where (a.branch_no = b.branch_no) and (b.oper_type='4' or b.oper_type='5') and oper_des<>'换卡转入余额'
             {0} group by b.branch_no,a.trade_type";
            // Conditions land after the fixed WHERE and before GROUP BY, so each one starts with
            // AND.
            var strWhereSql = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.trade_type = @trade_type");
            }

            string strWhere = strWhereSql.Length > 0 ? strWhereSql.ToString() : "";
            string strSql = string.Format(sql, strWhere);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(save_amt) AS save_amt,SUM(pay_amt) AS pay_amt,
                     SUM(gif_amt) AS gif_amt,SUM(sub_amt) AS sub_amt";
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
                    // For an end date of today or later, the range is cut at the supplied time
                    // when there is one. An earlier date, or a null time, is extended to 23:59:59
                    // so the whole day counts.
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
                // The branch matches by prefix, while trade_type below must match exactly.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Orders the per-branch rows by branch number.
            return "branch_no";
        }
    }
}
