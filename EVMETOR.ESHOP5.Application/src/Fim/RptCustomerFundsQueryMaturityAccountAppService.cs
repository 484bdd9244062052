/*
 * Builds the SQL text and parameters for a report of customer receivable rows from
 * t_fm_recpay_flow, each with its outstanding amount, keeping only rows whose acc_date is not
 * later than the database server's current time. GetSqlString joins the flow to customer records
 * and adds the fixed trans_no and customer-flag filters, then optional filters and a
 * branch-visibility filter. When resFrom is present, the report is limited to unsettled rows and
 * the date range moves from oper_date to acc_date. GetParams supplies the matching parameters
 * using the same key tests, so both methods change together. The aggregate list, the default sort
 * and the DTO properties all use the query's column aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using Evmetor.Payments;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptCustomerFundsQueryMaturityAccountAppService : BaseReportAppService<RptCustomerFundsQueryMaturityAccountDTO>
    {
        /// <summary>
        /// Returns the template with the WHERE clause placed in {0}; there is no grouping, so each
        /// flow row is one report row.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // no_pay_amt defaults both already_amt and already_amt2 to 0: should 100, already 70
            // and already2 null give 30. should_amt itself is not defaulted, so a null there gives
            // a null result.
            var sqlstring = @" SELECT t_bd_supcust_info.supcust_no,   ---客户编码
                                t_bd_supcust_info.sup_name,  ---客户名称 
                                t_fm_recpay_flow.voucher_no, ---  单号
                                should_amt = t_fm_recpay_flow.should_amt, ---应收金额  
                                already_amt = t_fm_recpay_flow.already_amt,---已收金额
                                (t_fm_recpay_flow.should_amt-isnull(t_fm_recpay_flow.already_amt,0)- isnull(t_fm_recpay_flow.already_amt2,0)) as no_pay_amt,---未收金额
                                already_amt2 = isnull(t_fm_recpay_flow.already_amt2,0),   
                                t_fm_recpay_flow.acc_date, ---应收日期
                                t_fm_recpay_flow.memo
                           FROM t_bd_supcust_info,   
                                t_fm_recpay_flow {0}
                            ";

            var paramsString = new StringBuilder();

            // FROM lists both tables without ON, so this condition is the join; removing it pairs
            // every flow with every customer.
            paramsString.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            paramsString.Append(" AND (t_fm_recpay_flow.trans_no in ('SO','RI','FC','RC'))");
            paramsString.Append(" AND ( t_bd_supcust_info.supcust_flag = 'C')");
            // getdate() is evaluated by the database, so rows whose acc_date lies after the
            // server's current time are left out whatever date range is requested.
            paramsString.Append(" AND t_fm_recpay_flow.acc_date <= getdate()");

            // resFrom is only tested for being present and non-blank; its value is not read, and
            // GetParams adds no parameter for it.
            if (conditions.ContainsKey("resFrom") && !string.IsNullOrEmpty(conditions["resFrom"].ToObject<string>().Trim()))
            {
                // Keeps only entries not settled, comparing should_amt with already_amt plus
                // already_amt2, each null taken as 0.
                paramsString.Append(" AND ISNULL(t_fm_recpay_flow.should_amt,0) <> ISNULL(t_fm_recpay_flow.already_amt,0) + ISNULL(t_fm_recpay_flow.already_amt2,0) ");
            }

            // With resFrom set the date range applies to acc_date, otherwise to oper_date, and the
            // same parameters serve both cases. Because of the getdate() condition, an acc_date
            // range ending after today still stops at the present.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                if (conditions.ContainsKey("resFrom") && !string.IsNullOrEmpty(conditions["resFrom"].ToObject<string>().Trim()))
                {
                    paramsString.Append(" AND t_fm_recpay_flow.acc_date >= @beginDate ");
                }
                else
                {
                    paramsString.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                if (conditions.ContainsKey("resFrom") && !string.IsNullOrEmpty(conditions["resFrom"].ToObject<string>().Trim()))
                {
                    paramsString.Append(" AND t_fm_recpay_flow.acc_date <= @endDate ");
                }
                else
                {
                    paramsString.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
                }
            }
            // branch_no and memo use LIKE with a % that GetParams appends, so both match by
            // prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND t_fm_recpay_flow.memo LIKE @memo");
            }
            // grantbranch goes into the SQL as raw text, so it must already be literal SQL: one
            // value for = and branch_header, and a list for IN(...).
            var grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch filter at all.
            if (currentOperId != "1001")//不为超级用户
            {
                if (currentBranchNo != "0000")//基层机构用户
                {
                    if (!string.IsNullOrEmpty(grantbranch))//可查看机构
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Allows flows whose four-character branch prefix is a branch with
                            // branch_header grantbranch, or grantbranch itself when its trade_type
                            // is '1'.
                            paramsString.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantbranch);
                        }
                        else
                        {
                            // Exact match between grantbranch and the first four characters of the
                            // flow's branch_no.
                            paramsString.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", grantbranch);
                        }
                    }
                    else//不可查看机构
                    {
                        // 1=2 makes the query return nothing when no branch is granted.
                        paramsString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//总公司用户登录职能总店
                {
                    if (!string.IsNullOrEmpty(grantbranch))//可查看机构
                    {
                        paramsString.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", grantbranch);
                    }
                    else//不可查看机构
                    {
                        paramsString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总公司用户
                {
                    // The value of grantbranch is not used in this case; it only decides between
                    // the exclusion filter and no rows.
                    if (!string.IsNullOrEmpty(grantbranch))//可查看机构
                    {
                        // Excludes flows whose branch prefix belongs to a branch with a
                        // branch_header other than '0000' or with trade_type '1'.
                        paramsString.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");//不为总公司
                    }
                    else//不可查看机构
                    {
                        paramsString.Append(" AND 1=2");
                    }
                }
            }
            // WHERE 1=1 lets the clause start with the first fragment's AND.
            var condition = paramsString.Length > 0 ? string.Format(" WHERE 1=1 {0}", paramsString.ToString()) : "";
            var sqlString = string.Format(sqlstring, condition);
            return sqlString;
        }

        /// <summary>
        /// Sums the query's aliases. Because no_pay_amt defaults both paid amounts to 0, only a
        /// null should_amt leaves a row out of that total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,
                     SUM(no_pay_amt) AS no_pay_amt";
        }
        /// <summary>
        /// The default order uses the supcust_no column of the result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
        /// <summary>
        /// Builds parameters for the same keys GetSqlString tests; the date bounds apply to
        /// whichever column resFrom selected.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = (DateTime)beginDate;
                sqlParameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // With time supplied, an end date of today or later becomes time; otherwise
                    // the end date is extended to 23:59:59 so the whole day is included.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        var endDateTemp = (DateTime)endDate;
                        endTime = endDateTemp.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes branch_no LIKE a prefix match.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // The trailing % makes memo LIKE a prefix match.
                sqlParameters.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameters;
        }

    }
    /// <summary>
    /// One report row; property names repeat the query's column aliases, and acc_date is serialized
    /// through EvmetorDateTimeConverter.
    /// </summary>
    public class RptCustomerFundsQueryMaturityAccountDTO : BaseReportDTO
    {
        public String supcust_no { get; set; }
        public String sup_name { get; set; }
        public String voucher_no { get; set; }
        public decimal? should_amt { get; set; }
        public decimal? already_amt { get; set; }
        public decimal? already_amt2 { get; set; }
        public decimal? no_pay_amt { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }
        public String memo { get; set; }
    }

}
