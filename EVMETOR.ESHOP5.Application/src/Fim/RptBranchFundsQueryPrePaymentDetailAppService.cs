/*
 * Builds the SQL for a branch report of internal-flow rows restricted to a single pay_type and
 * trans_no value, listing per voucher the amount due, the amount settled, the outstanding
 * difference and acc_date as text. As overrides of BaseReportAppService hooks, GetSqlString
 * supplies the query, GetParams the bound values, GetSumSqlString the totals columns and
 * GetDefaultSort the ordering column. Both builders check the same condition keys in the same way,
 * so placeholders and parameters stay matched. The caller's operator, branch and area login select
 * a visibility rule that narrows rows further.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 支公司预付款明细
    /// </summary>
    public class RptBranchFundsQueryPrePaymentDetailAppService : BaseReportAppService<RptBranchFundsQueryPrePaymentDetailDTO>
    {
        /// <summary>
        /// Fills {0} of SQL_RAW with a WHERE clause made of fixed predicates, optional filters and
        /// one visibility rule. A condition is used only when its key exists and its trimmed string
        /// is non-blank.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The tables are joined only by the supcust_no = branch_no predicate below, since the
            // FROM list has no join keyword. no_pay_amt is per row, e.g. 800 due and 800 settled
            // give 0; open and closed rows are both listed because no balance test is added.
            // acc_date comes back as a 10-character style 121 string, matching the DTO's string
            // property.
            const string SQL_RAW = @" 
                        SELECT  t_bd_branch_info.branch_no ,
                                t_bd_branch_info.branch_name ,
                                t_fm_internal_flow.should_amt ,
                                t_fm_internal_flow.already_amt ,
                                no_pay_amt = t_fm_internal_flow.should_amt
                                - t_fm_internal_flow.already_amt ,
                                t_fm_internal_flow.voucher_no ,
                                CONVERT(CHAR(10), t_fm_internal_flow.acc_date, 121) AS acc_date
                        FROM    t_fm_internal_flow ,
                                t_bd_branch_info
                        {0}";
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" AND t_fm_internal_flow.supcust_no = t_bd_branch_info.branch_no");
            // Both values are literals in the SQL, not parameters, so they apply whatever
            // conditions are passed.
            sbWhere.Append(" AND t_fm_internal_flow.pay_type = -1");
            sbWhere.Append(" AND t_fm_internal_flow.trans_no = 'HB'");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range bounds oper_date, while the row shows acc_date.
                sbWhere.Append(" AND t_fm_internal_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_internal_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, so this is a prefix match on supcust_no.
                sbWhere.Append(" AND t_fm_internal_flow.supcust_no LIKE @branch_no");
            }
            // Read once and written into the SQL text itself, not bound: it has to be a single
            // value after = and a list inside IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" bypasses visibility. For all others one rule is picked from the
            // login branch, and an empty grantBranch adds 1=2 so no rows come back.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees prefixes of the branches it heads, plus itself
                            // when its trade_type is '1'. Other branches see only their own
                            // four-character prefix.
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
                        // With plain "0000", only grantBranch's emptiness matters. The filter
                        // excludes prefixes of branches whose header is not "0000" and whose
                        // trade_type is not '5'.
                        sbWhere.Append(" AND left(t_fm_internal_flow.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            // sbWhere always carries the fixed predicates here, so the WHERE prefix is always
            // used.
            string where = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string result = string.Format(SQL_RAW, where);
            return result;
        }

        /// <summary>
        /// Sums the per-row amounts by their output aliases.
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
        /// Builds the parameters with the same checks as GetSqlString. time serves as the end
        /// cutoff when endDate is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> spars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound when beginDate is non-blank but converts to null.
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
                    // An end date from today onward uses time if it is supplied. An earlier date
                    // is stretched to 23:59:59 so that whole day is included. A null conversion
                    // keeps the far-future default.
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
                // The trailing % gives the prefix match used by the LIKE on supcust_no.
                spars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return spars;
        }
    }

    /// <summary>
    /// 支公司预付款明细
    /// </summary>
    public class RptBranchFundsQueryPrePaymentDetailDTO : BaseReportDTO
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
        public string acc_date { get; set; }
    }
}
