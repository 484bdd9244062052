/*
 * Builds the SQL for a branch report of internal-flow rows that are still open and already due,
 * listing per voucher the amount due, the amount settled and the amount outstanding. As overrides
 * of BaseReportAppService hooks, GetSqlString supplies the query text, GetParams the bound values,
 * GetSumSqlString the totals columns and GetDefaultSort the ordering column. The two builders
 * check the same condition keys in the same way, so each @name placeholder has a parameter.
 * Visibility rules based on the caller's operator, branch and area login narrow the rows further.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 支公司到期挂帐明细
    /// </summary>
    public class RptBranchFundsQueryMaturityAccountAppService : BaseReportAppService<RptBranchFundsQueryMaturityAccountDTO>
    {
        /// <summary>
        /// Fills {0} of SQL_RAW with a WHERE clause made of fixed predicates, optional filters from
        /// conditions and a visibility rule. A condition applies only when its key exists and its
        /// trimmed string is non-blank.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Unlike the string-formatted column in similar reports, acc_date is returned as a raw
            // datetime, which suits the DTO's DateTime? property. The join comes only from the
            // WHERE predicate added next. no_pay_amt is computed per row, e.g. should_amt 1000 and
            // already_amt 400 give 600.
            const string SQL_RAW = @" 
                  SELECT t_bd_branch_info.branch_no,   
                         t_bd_branch_info.branch_name,   
                         t_fm_internal_flow.voucher_no,   
                         should_amt = t_fm_internal_flow.should_amt,   
                         already_amt = t_fm_internal_flow.already_amt,  
                         no_pay_amt = should_amt - already_amt, 
                         t_fm_internal_flow.acc_date
                  FROM   t_bd_branch_info,   
                         t_fm_internal_flow  
                  {0}";
            StringBuilder sbWhere = new StringBuilder();
            // These three predicates are always present. Rows with should_amt equal to already_amt
            // are dropped, and only rows whose acc_date is at or before the database server's
            // current time remain, whatever range the caller asks for.
            sbWhere.Append(" AND t_bd_branch_info.branch_no = t_fm_internal_flow.supcust_no");
            sbWhere.Append(" AND t_fm_internal_flow.should_amt <> t_fm_internal_flow.already_amt");
            sbWhere.Append(" AND t_fm_internal_flow.acc_date <= getdate()");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both range filters also act on acc_date, so an endDate later than now has no
                // effect beyond the getdate() bound above.
                sbWhere.Append(" AND t_fm_internal_flow.acc_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_internal_flow.acc_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters on the branch table's code, which the join makes equal to supcust_no.
                // GetParams adds % to make it a prefix match.
                sbWhere.Append(" AND t_bd_branch_info.branch_no like @branch_no");
            }
            // Read once and written into the SQL text itself, not bound: it has to be a single
            // value where it follows = and a list where it sits inside IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" sees every row. Everyone else gets one rule based on the login
            // branch, and an empty grantBranch adds 1=2 in each case, so nothing is returned
            // instead of running unfiltered.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees supcust_no prefixes of branches headed by
                        // grantBranch, plus grantBranch itself when its trade_type is '1'. Any
                        // other branch sees only its own four-character prefix.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN( select branch_no from t_bd_branch_info where branch_header ={0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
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
                        // With plain "0000", grantBranch only has to be non-empty. The filter
                        // drops prefixes of branches whose header is not "0000" and whose
                        // trade_type is not '5'.
                        sbWhere.Append(" AND left(t_fm_internal_flow.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            // The fixed predicates above keep sbWhere non-empty, so the WHERE prefix is always
            // added.
            string where = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string result = string.Format(SQL_RAW, where);
            return result;
        }

        /// <summary>
        /// Totals use the output column aliases, so outstanding amounts are summed from the per-row
        /// differences.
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
        /// Builds parameters with the same key and non-blank checks as GetSqlString, so the lists
        /// stay in step. time is an optional cutoff for end dates that reach today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> spars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used as the lower bound when beginDate is non-blank but converts to null.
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
                    // An end date of today or later is replaced by time when it is supplied.
                    // Otherwise the date is extended to 23:59:59 of that day, e.g. day D at
                    // midnight becomes D 23:59:59. A null conversion leaves the far-future
                    // default.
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
                // The trailing % gives the prefix match used by the LIKE filter on branch_no.
                spars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return spars;
        }
    }

    /// <summary>
    /// 支公司到期挂帐明细
    /// </summary>
    public class RptBranchFundsQueryMaturityAccountDTO : BaseReportDTO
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
        /// 单据编码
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
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }
    }
}
