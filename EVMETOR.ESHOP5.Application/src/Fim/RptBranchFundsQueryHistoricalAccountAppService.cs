/*
 * Builds the SQL for a branch report that joins internal-flow rows to their branch record and
 * lists, per voucher, the amount due, the amount settled and the difference. As overrides of
 * BaseReportAppService hooks, GetSqlString supplies the query text, GetParams the bound values,
 * GetSumSqlString the totals columns and GetDefaultSort the ordering column. GetSqlString and
 * GetParams test the same condition keys with the same non-blank check, so every @name placeholder
 * written into the SQL gets a matching parameter. The operator, branch and area login passed in
 * narrow the rows further.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 支公司历史挂帐明细
    /// </summary>
    public class RptBranchFundsQueryHistoricalAccountAppService : BaseReportAppService<RptBranchFundsQueryHistoricalAccountDTO>
    {
        /// <summary>
        /// Fills the {0} slot of SQL_RAW with a WHERE clause built in three parts: a fixed join,
        /// optional filters taken from conditions, and a visibility rule chosen from the caller's
        /// identity. A condition counts only when its key is present and its string value is
        /// non-blank after trimming.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The FROM list is comma-separated with no join keyword, so the two tables are tied
            // together only by the supcust_no = branch_no predicate added below; without it every
            // flow row would pair with every branch. no_pay_amt is worked out per row, e.g.
            // should_amt 500 and already_amt 320 give 180. acc_date is cut to 10 characters in
            // style 121, which is why the DTO holds it as a string.
            const string SQL_RAW = @" 
                          SELECT t_bd_branch_info.branch_no,   
                          t_bd_branch_info.branch_name,   
                          t_fm_internal_flow.should_amt,   
                          t_fm_internal_flow.already_amt, 
                          no_pay_amt = t_fm_internal_flow.should_amt - t_fm_internal_flow.already_amt,
                          t_fm_internal_flow.voucher_no,   
                          t_fm_internal_flow.oper_date,
                          convert(char(10),t_fm_internal_flow.acc_date,121) as acc_date,   
                          t_fm_internal_flow.pay_date,
                          t_fm_internal_flow.memo
                     FROM t_fm_internal_flow,   
                          t_bd_branch_info 
                     {0}";
            // Every fragment starts with " AND ", so fragments can be appended in any order after
            // the "WHERE 1=1" prefix added at the end.
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" AND t_fm_internal_flow.supcust_no = t_bd_branch_info.branch_no");
            // Both range filters act on oper_date, not on acc_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_internal_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_internal_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE is used because GetParams appends %, so a code such as 01 also matches
                // 0101, 0102 and so on.
                sbWhere.Append(" AND t_fm_internal_flow.supcust_no like @branch_no");
            }
            // Read once for the visibility rules below. It is written into the SQL text itself
            // rather than bound, so its form has to fit where it lands: a single comparable value
            // after = and a list inside IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every visibility rule. For everyone else the rule depends on
            // the login branch: a branch other than "0000", "0000" with an area login, or plain
            // "0000". In each case an empty grantBranch appends 1=2, so the query returns no rows
            // instead of running unfiltered.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, the first four characters of supcust_no must
                            // name either a branch whose branch_header is grantBranch or
                            // grantBranch itself when its trade_type is '1'. A branch that is not
                            // a header sees only its own four-character prefix.
                            sbWhere.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // With plain "0000", grantBranch is only tested for emptiness and never
                        // appears in the text. The filter drops prefixes of branches whose header
                        // is not "0000" and whose trade_type is not '5'.
                        sbWhere.Append(" AND left(t_fm_internal_flow.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            // sbWhere always holds at least the join predicate here, so the WHERE 1=1 prefix and
            // the join are always applied.
            string where = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string result = string.Format(SQL_RAW, where);
            return result;
        }

        /// <summary>
        /// Totals are taken over the query's output columns by alias, so no_pay_amt is summed from
        /// the per-row differences.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string result = @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt";
            return result;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Builds parameters with the same key and non-blank checks as GetSqlString. time is an
        /// optional cutoff used only for end dates that reach today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> spars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If beginDate is non-blank but converts to null, this early fixed value becomes
                // the lower bound, so @beginDate still has a value.
                DateTime beginDateTmp = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                {
                    beginDateTmp = beginDate.Value;
                }
                spars.Add(new SqlParameter("@beginDate", beginDateTmp));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTmp = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    // An end date of today or later uses time when it is given, so the range stops
                    // at that moment. An earlier end date is pushed to 23:59:59 of the same day so
                    // the whole day counts, e.g. day D at midnight becomes D 23:59:59. A null
                    // conversion keeps the far-future value above.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTmp = time.Value;
                    }
                    else
                    {
                        endDateTmp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                spars.Add(new SqlParameter("@endDate", endDateTmp));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match on the trimmed
                // code.
                spars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return spars;
        }
    }

    /// <summary>
    /// 支公司历史挂帐明细
    /// </summary>
    public class RptBranchFundsQueryHistoricalAccountDTO : BaseReportDTO
    {
        /// <summary>
        /// 支公司编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 支公司名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 应收
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 已收
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 未收合计
        /// </summary>
        public decimal? no_pay_amt { get; set; }

        /// <summary>
        /// 应收期限
        /// </summary>
        public string acc_date { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 即时日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string memo { get; set; }
    }
}
