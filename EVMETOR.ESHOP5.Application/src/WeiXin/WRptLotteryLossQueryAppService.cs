/*
 * Builds the SQL and parameters for a paged report of lottery loss rows, joining each row to the
 * member name and the branch name. GetSqlString always filters by a created-time range and appends
 * one clause per optional filter. GetParams adds the matching parameters, using the same
 * trim-and-non-empty test so every appended placeholder has a value. created_time is the default
 * sort, and there is no sum query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WRptLotteryLossQueryAppService : BaseReportAppService<LotteryLossDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            // NOLOCK reads do not wait for writers' locks and can return uncommitted rows.
            // @begin_time and @end_time are always referenced, so conditions must contain both the
            // beginDate and endDate keys for GetParams to supply them. Each fragment ends with a
            // space so that appended clauses stay separated.
            sql.Append(@"SELECT a.flow_id, a.unique_no, a.flow_no, a.card_id, a.branch_no, a.lottery_activity_id, a.git_value, a.order_amount, a.upload_flag, a.created_time, a.updated_time,
dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name, c.branch_name
FROM wxsf_reward_lose a WITH(NOLOCK)
LEFT JOIN t_rm_vip_info b WITH(NOLOCK) ON a.card_id = b.card_id
LEFT JOIN t_bd_branch_info c WITH(NOLOCK) ON a.branch_no = c.branch_no
WHERE a.created_time BETWEEN @begin_time AND @end_time ");

            // A filter key that is present must hold a string, since Trim is called on it. A blank
            // value adds no clause.
            if (conditions.ContainsKey("branchNo"))
            {
                string val = conditions["branchNo"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    sql.Append(@"AND a.branch_no = @branch_no ");
                }
            }

            if (conditions.ContainsKey("flowNo"))
            {
                string val = conditions["flowNo"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    // This is a prefix match, because GetParams appends % to the trimmed value;
                    // for example, A12 matches A12, A123 and so on.
                    sql.Append(@"AND a.flow_no LIKE @flow_no ");
                }
            }


            if (conditions.ContainsKey("cardId"))
            {
                string val = conditions["cardId"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    sql.Append(@"AND a.card_id LIKE @card_id ");
                }
            }


            if (conditions.ContainsKey("uploadFlag"))
            {
                string val = conditions["uploadFlag"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    sql.Append(@"AND a.upload_flag = @upload_flag ");
                }
            }

            return sql.ToString();
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "created_time";
        }

        /// <summary>
        /// Must stay in step with GetSqlString: each parameter is added under exactly the test that
        /// added its placeholder. Otherwise SQL Server reports an undeclared variable.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate"))
            {
                var val = conditions["beginDate"].ToObject<System.DateTime?>();
                // A null begin date falls back to today, and the time of day is dropped so the
                // range starts at midnight.
                if (!val.HasValue)
                {
                    val = System.DateTime.Today;
                }
                paramList.Add(new SqlParameter("@begin_time", val.Value.Date));
            }

            if (conditions.ContainsKey("endDate"))
            {
                var val = conditions["endDate"].ToObject<System.DateTime?>();
                if (!val.HasValue)
                {
                    System.DateTime now = System.DateTime.Today;
                    // A null end date becomes today at 23:59:59. A given end date keeps its day
                    // but moves to 23:59:59. Either way, BETWEEN covers the whole last day except
                    // fractions of its final second.
                    val = new System.DateTime(now.Year, System.DateTime.Today.Month, System.DateTime.Today.Day, 23, 59, 59);
                }
                else
                {
                    val = new System.DateTime(val.Value.Year, val.Value.Month, val.Value.Day, 23, 59, 59);
                }
                paramList.Add(new SqlParameter("@end_time", val.Value));
            }

            if (conditions.ContainsKey("branchNo"))
            {
                string val = conditions["branchNo"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    paramList.Add(new SqlParameter("@branch_no", val));
                }
            }

            if (conditions.ContainsKey("flowNo"))
            {
                string val = conditions["flowNo"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    // % is appended after trimming, so the value acts as a prefix for LIKE. Any %
                    // or _ typed into the filter still works as a wildcard.
                    paramList.Add(new SqlParameter("@flow_no", val + "%"));
                }
            }

            if (conditions.ContainsKey("cardId"))
            {
                string val = conditions["cardId"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    paramList.Add(new SqlParameter("@card_id", val + "%"));
                }
            }

            if (conditions.ContainsKey("uploadFlag"))
            {
                string val = conditions["uploadFlag"].ToObject<string>().Trim();
                if (val.Length > 0)
                {
                    paramList.Add(new SqlParameter("@upload_flag", val));
                }
            }

            return paramList;
        }
    }
}
