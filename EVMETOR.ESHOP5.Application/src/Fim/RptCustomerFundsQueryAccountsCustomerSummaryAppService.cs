/*
 * Builds a per-customer summary of open receivable rows from t_fm_recpay_flow, collected by two
 * subqueries joined with UNION and then grouped by customer in an outer query aliased s. The first
 * subquery takes SO and RI rows whose voucher is a t_wm_sheet_master sheet. The second takes FC
 * and RC rows whose voucher is a t_fm_charge_master sheet. Both share the customer-flag,
 * open-balance, date, branch and customer filters, and reuse the same @placeholders that GetParams
 * fills. Visibility rules apply to s.branch_no after the union and before grouping.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 客户挂账汇总
    /// </summary>
    public class RptCustomerFundsQueryAccountsCustomerSummaryAppService : BaseReportAppService<RptCustomerFundsQueryAccountsCustomerSummaryDTO>
    {
        /// <summary>
        /// Three builders feed the three slots of SQL_RAW: sbWhere the sheet-master subquery,
        /// sbWhere2 the charge-master subquery, and sbWhere3 the outer filter followed by GROUP BY.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} and {1} take each subquery's WHERE clause and {2} takes the outer filter and
            // grouping, so GROUP BY has to stay at the end of sbWhere3. UNION drops rows identical
            // in all ten columns; voucher_no and branch_no are among them, which keeps different
            // vouchers apart. no_pay_amt counts a null already_amt2 as zero, e.g. 1000 due, 700
            // settled and null already_amt2 give 300.
            const string SQL_RAW = @" 
                        SELECT  
                        s.supcust_no ,
                        s.sup_name,
                        SUM(s.should_amt) should_amt, --- 应收金额 
                        SUM(s.already_amt) already_amt, ---已收金额  
                        SUM(s.sheet_amt) sheet_amt   ,  --单据金额 
                        SUM(ISNULL(s.should_amt2, 0)) should_amt2   ,  ---优惠金额 
                        SUM(ISNULL(s.already_amt2, 0)) already_amt2   ,
                        SUM(no_pay_amt) no_pay_amt--未收金额
                 FROM 
                ((SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        t_wm_sheet_master
                        {0}
                        )
                        UNION (
                        SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        dbo.t_fm_charge_master
                        {1}
                        ) ) AS s where 1=1 {2}";
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhere2 = new StringBuilder();
            StringBuilder sbWhere3 = new StringBuilder();
            // The shared predicates go into sbWhere first and are copied into sbWhere2 before any
            // subquery-specific line is added. Each subquery then gets the shared part once, plus
            // only its own trans_no set and master-table join; moving the copy later would carry
            // the SO/RI lines into the charge-master subquery. A row stays while should_amt
            // differs from already_amt plus already_amt2 (null as 0), so 1000 against 700 + 300 is
            // left out.
            sbWhere.Append(" AND t_fm_recpay_flow.supcust_no=t_bd_supcust_info.supcust_no");
            sbWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            sbWhere.Append(" AND t_fm_recpay_flow.should_amt<>t_fm_recpay_flow.already_amt +isnull(t_fm_recpay_flow.already_amt2,0)");
            sbWhere2.Append(sbWhere.ToString());
            sbWhere2.Append(" AND t_fm_recpay_flow.trans_no IN ('FC','RC')");
            sbWhere2.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            sbWhere.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            sbWhere.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");
            // Each optional filter is appended to both subqueries with the same placeholder, so
            // one parameter serves both halves of the union.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                sbWhere2.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                sbWhere2.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
                sbWhere2.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
            }
            // Unlike the prefix-matched branch_no, sup_no must match exactly.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
                sbWhere2.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            // Read once and written into the SQL text itself, not bound, so it has to be a single
            // value after = and a list inside IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Visibility goes into sbWhere3 and so filters the union result through s.branch_no,
            // not each subquery. Operator "1001" skips it. For everyone else an empty grantBranch
            // adds 1=2, which empties the report.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees branch prefixes it heads, plus itself when its
                            // trade_type is '1'. Any other branch sees only its own four-character
                            // prefix.
                            sbWhere3.AppendFormat(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            sbWhere3.AppendFormat(" AND left(s.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        sbWhere3.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere3.AppendFormat(" AND left(s.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        sbWhere3.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // The exclusion here uses OR: it drops prefixes of any branch whose header
                        // is not "0000", and of any branch whose trade_type is '1'. grantBranch is
                        // only tested for emptiness.
                        sbWhere3.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");
                    }
                    else
                    {
                        sbWhere3.Append(" AND 1=2");
                    }
                }
            }
            // Appended after the visibility filter because both share slot {2}. The WHERE on
            // s.branch_no runs before grouping, so branch_no need not be a grouped column.
            sbWhere3.Append(" GROUP BY s.supcust_no,s.sup_name");
            // Both subquery builders always hold the shared predicates here, so each subquery
            // always gets its WHERE clause.
            string where = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string where2 = sbWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere2.ToString()) : "";
            string result = string.Format(SQL_RAW, where, where2, sbWhere3.ToString());
            return result;
        }

        /// <summary>
        /// Sums the grouped customer rows by their output aliases, including the already_amt2
        /// total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string result = @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,
                     SUM(no_pay_amt) AS no_pay_amt";
            return result;
        }

        /// <summary>
        /// supcust_no is one of the grouped columns, so it is available for ordering.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// Builds the parameters with the same key and non-blank checks as GetSqlString. Each date
        /// parameter is added once and used by both subqueries. time is the end cutoff for end
        /// dates of today or later.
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
                    // An end date from today onward uses time when given. An earlier one becomes
                    // 23:59:59 of that day so the day's rows are included. A null conversion keeps
                    // the far-future default.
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
                // The trailing % makes the branch filter a prefix match on the trimmed code.
                spars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // sup_no is trimmed but gets no wildcard, matching the equality test in
                // GetSqlString.
                spars.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                spars.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return spars;
        }
    }

    /// <summary>
    /// 客户挂账汇总
    /// </summary>
    public class RptCustomerFundsQueryAccountsCustomerSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 已收金额
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? already_amt2 { get; set; }

        /// <summary>
        /// 未收金额
        /// </summary>
        public decimal? no_pay_amt { get; set; }
    }
}
