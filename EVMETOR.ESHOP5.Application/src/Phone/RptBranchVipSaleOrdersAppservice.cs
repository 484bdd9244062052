/*
 * Reports, per four-character branch, the retail quantity and amount of sales made with a member
 * card, and that amount's share of all retail takings there. GetParams turns the begin and end
 * dates into DateTime parameters and the branch into a prefix pattern. GetSqlString adds the
 * matching filters only under the same presence test, then appends the permission filter through
 * Wsm.WsmReportSql.AppendGrant on a.branch_no.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 门店会员销售
    /// </summary>
    public class RptBranchVipSaleOrdersAppservice : BasePhoneReportAppService<RptBranchVipSaleOrdersDTO>
    {

        /// <summary>
        /// Supplies parameters for the member sales query that the base class runs.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            DateTime? dtNow = DateTime.Now;
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtBegin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtBegin.HasValue)
                {
                    begindate = dtBegin.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", begindate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtEnd = conditions["endDate"].ToObject<DateTime?>();
                DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEnd.HasValue)
                {
                    // An end date at or past this moment is capped at now; an earlier end date
                    // that carries a time is kept exactly.
                    if (DateTime.Compare(dtEnd.Value, DateTime.Now) >= 0 && dtNow.HasValue)
                    {
                        enddate = dtNow.Value;
                    }
                    else
                    {
                        //判断截至日期的时分秒是不是0 
                        if (dtEnd.Value.TimeOfDay.Ticks > 0)
                        {
                            // For example, an end time of 18:30 on an earlier day stays 18:30, and
                            // sales later that day are left out.
                            enddate = dtEnd.Value;
                        }
                        else
                        {
                            // An end date with no time part is stretched to 23:59:59 of that day
                            // so the whole day is counted.
                            enddate = dtEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59); //时分秒设置为23:59:59
                        }
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", enddate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % makes branch_no a prefix match. The size of 8 includes the %, so a branch
                // code longer than 7 characters is cut short.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return sqlParams;
        }

        /// <summary>
        /// 门店会员（有卡号）零售数量金额，sale_per 为会员金额占门店零售金额的比例
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Member rows are those with a non-empty card_id. Quantity subtracts sell_way 'B' and
            // adds every other sell_way, while amounts add 'A', subtract 'B' and count nothing
            // else. sale_per divides the member amount by the branch's amount over all rows, card
            // or not, and is 0 when that total is 0; e.g. 300 of 1200 gives 0.25. Flow rows from
            // '010101' join on LEFT(a.branch_no,4) and land under branch '0101'.
            string sql = @"SELECT c.branch_name, SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'B' then -a.sale_qnty else a.sale_qnty end) ELSE 0 END) AS sale_qty,
        SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end) ELSE 0 END) AS sale_amt,
        CASE SUM((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end)) WHEN 0 THEN 0 ELSE SUM(CASE WHEN isnull(a.card_id,'') <> '' THEN (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end) ELSE 0 END) / SUM((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end)) END AS sale_per
FROM    t_rm_saleflow a JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4)
WHERE   1=1 {0}
GROUP BY c.branch_no, c.branch_name";
            StringBuilder sb = new StringBuilder();
            // Uses the same key test as GetParams, so each placeholder appended here has its
            // parameter.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("beginDate")) sb.Append(" AND a.oper_date >= @beginDate");
            if (has("endDate")) sb.Append(" AND a.oper_date <= @endDate");
            // LIKE uses the trailing % added in GetParams, so '01' also picks up rows for '0101'
            // and '0102'.
            if (has("branch_no")) sb.Append(" AND a.branch_no LIKE @branch_no");
            // The permission filter is appended to the same builder and tests a.branch_no, the
            // full flow branch code, while results are grouped by its first four characters.
            Wsm.WsmReportSql.AppendGrant(sb, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "a.branch_no");
            return string.Format(sql, sb.ToString());
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
