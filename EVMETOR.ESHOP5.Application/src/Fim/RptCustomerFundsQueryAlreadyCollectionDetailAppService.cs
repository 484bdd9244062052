/*
 * Builds the SQL text and parameters for a detail report of approved receipt sheets per customer:
 * one row per sheet, with its discount total summed from the sheet's detail lines. GetSqlString
 * fills a fixed SELECT with a WHERE clause made of three parts: join conditions, optional filters
 * read from the conditions dictionary, and a branch-visibility filter chosen from the operator,
 * branch and area-login values. It ends the clause with a GROUP BY. GetParams supplies a parameter
 * for each optional filter GetSqlString added, using the same key checks, so the two methods must
 * change together. GetSumSqlString and GetDefaultSort name columns of the query's result, and the
 * DTO's properties carry the same names.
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
using Evmetor.Payments;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptCustomerFundsQueryAlreadyCollectionDetailAppService : BaseReportAppService<RptCustomerFundsQueryAlreadyCollectionDetailDTO>
    {
        /// <summary>
        /// Returns the full statement; the {0} placeholder in the template receives the WHERE
        /// clause, which in this query also carries the GROUP BY.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The three tables are listed comma-separated with no ON clause, and their join
            // conditions are appended to the WHERE text below; dropping one of those lines turns
            // the query into a cross product. pay_name comes from a TOP 1 subquery, so a single
            // name is taken even when several payment rows share the pay_way.
            var sqlstring = @" 
                         select a.sheet_no,
                         a.supcust_no,
                         b.sup_name,
                         a.work_date,--审核日期
                         confirm_man = dbo.fn_get_oper_name(a.confirm_man),--审核人
                         a.sheet_amt as should_amt,---收款金额
                         a.pay_way ,
                         (select top 1 d.pay_name from t_bd_payment_info as d where pay_flag = '2' and d.pay_way = a.pay_way) as pay_name,
                         sum(isnull(c.other_amt,0)) as other_amt--优惠金额
                        from t_fm_recpay_master a,
                             t_fm_recpay_detail c,
                             t_bd_supcust_info b
                        {0}";
            // Every fragment starts with AND because the whole text is later placed after WHERE
            // 1=1.
            var paramsString = new StringBuilder();
            paramsString.Append(" AND a.trans_no = 'RP'");
            paramsString.Append(" AND a.approve_flag = '1'");
            paramsString.Append(" AND a.sheet_no = c.sheet_no");
            paramsString.Append(" AND b.supcust_flag='C'");
            paramsString.Append(" AND a.supcust_no = b.supcust_no");
            // An optional filter is added only when its key is present and its value is non-blank
            // after trimming. GetParams uses the same test, so every placeholder written here gets
            // a parameter and a blank value leaves the filter out entirely.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND a.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND a.supcust_no = @sup_no");
            }

            // oper_id and pay_way are LIKE filters; GetParams appends % to their values, giving a
            // prefix match, so a value "A" matches every entry beginning with "A".
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND a.confirm_man like @oper_id");
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                paramsString.Append(" AND a.pay_way like @pay_way");
            }

            // grantbranch is spliced into the SQL as raw text, not as a parameter. It must
            // therefore already be SQL literal text: a single value where it is compared with = or
            // branch_header, and a list where it is placed in IN(...).
            var grantbranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // When currentOperId is "1001", none of the branches below runs and no branch filter
            // is added.
            if (currentOperId != "1001")//不为超级用户
            {
                if (currentBranchNo != "0000")//基层机构用户
                {
                    if (!string.IsNullOrEmpty(grantbranch))//可查看机构
                    {
                        // Each receipt's branch is found through the detail row's voucher_no,
                        // looked up in either t_wm_Sheet_master or t_fm_charge_master. A row
                        // passes if either lookup lands in a branch whose branch_header is
                        // grantbranch, or in grantbranch itself when its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            paramsString.AppendFormat(@" AND (
                                    exists( select top 1 
                                                    branch_flag 
                                                from t_wm_Sheet_master 
                                                where t_wm_sheet_master.sheet_no = c.voucher_no 
                                                    and t_wm_sheet_master.branch_flag IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0})) )  
                                    or 
                                    exists( select top 1 
                                                    branch_no 
                                                from t_fm_charge_master 
                                                where t_fm_charge_master.sheet_no = c.voucher_no 
                                                    and t_fm_charge_master.branch_no IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0})) ) 
                                )", grantbranch);
                        }
                        else
                        {
                            // These two AppendFormat calls build one parenthesised OR: the opening
                            // parenthesis is on this line and the closing one on the next, so the
                            // two lines must stay together.
                            paramsString.AppendFormat(" AND ((select top 1 branch_flag from t_wm_Sheet_master where t_wm_sheet_master.sheet_no = c.voucher_no)   ={0}", grantbranch);
                            paramsString.AppendFormat(" or (select top 1 branch_no from t_fm_charge_master where t_fm_charge_master.sheet_no = c.voucher_no)   ={0})", grantbranch);
                        }
                    }
                    else//不可查看机构
                    {
                        // 1=2 is always false, so the report returns no rows when no branch is
                        // granted.
                        paramsString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//总公司用户登录职能总店
                {
                    if (!string.IsNullOrEmpty(grantbranch))//可查看机构
                    {
                        // Same paired-parenthesis OR as the single-branch case, but it tests
                        // membership in the grantbranch list instead of equality.
                        paramsString.AppendFormat(" AND ((select top 1 branch_flag from t_wm_Sheet_master where t_wm_sheet_master.sheet_no = c.voucher_no)   IN({0})", grantbranch);
                        paramsString.AppendFormat(" or (select top 1 branch_no from t_fm_charge_master where t_fm_charge_master.sheet_no = c.voucher_no)   IN({0}))", grantbranch);
                    }
                    else//不可查看机构
                    {
                        paramsString.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && !string.IsNullOrEmpty(grantbranch))//总公司用户
                {
                    // Head-office users see only vouchers not belonging to a sub-branch or to a
                    // trade type '1' branch; when grantbranch is empty the else below returns no
                    // rows.
                    paramsString.AppendFormat(@"  AND (
                                not exists( select top 1 
                                                branch_flag 
                                            from t_wm_Sheet_master 
                                            where t_wm_sheet_master.sheet_no = c.voucher_no 
                                                and t_wm_sheet_master.branch_flag IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') ))  
                                AND 
                                not exists( select top 1 
                                                branch_no 
                                            from t_fm_charge_master 
                                            where t_fm_charge_master.sheet_no = c.voucher_no 
                                                and t_fm_charge_master.branch_no IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )) 
                            ) ");
                }
                else//不可查看机构
                {
                    paramsString.Append(" AND 1=2");
                }
            }

            // GROUP BY is appended last to the same builder, so it follows every filter; any
            // fragment appended after this line would land after GROUP BY and break the statement.
            // Grouping collapses the detail rows of c to one row per sheet with other_amt summed
            // and null taken as 0: detail values 5, null and 3 give 8, while should_amt stays the
            // master amount counted once.
            paramsString.Append(" group by a.sheet_no,a.supcust_no,b.sup_name,a.work_date,a.confirm_man,a.sheet_amt,a.pay_way ");
            // WHERE 1=1 gives the leading AND of the first fragment something to follow.
            var condition = paramsString.Length > 0 ? string.Format(" WHERE 1=1 {0}", paramsString.ToString()) : "";
            var sqlString = string.Format(sqlstring, condition);
            return sqlString;
        }
        /// <summary>
        /// Aggregate list over the result's column aliases should_amt and other_amt; renaming
        /// either alias in GetSqlString requires changing it here too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(should_amt) AS should_amt,SUM(other_amt) AS other_amt";
        }
        /// <summary>
        /// The default order uses the result column supcust_no, which the SELECT returns under that
        /// name.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
        /// <summary>
        /// Builds parameters only for the placeholders GetSqlString emits; time, when given, caps a
        /// range that reaches today.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields null, the fixed lower bound built on the next line is
                // kept.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = (DateTime)beginDate;
                sqlParameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // This upper bound is used only when the conversion yields null.
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is replaced by time itself when time is
                    // supplied. Otherwise the range ends at 23:59:59 on the end date, so an end
                    // date three days back includes that whole day. With time null, even today's
                    // date gets the 23:59:59 form.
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
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // The % suffix turns the LIKE in GetSqlString into a prefix match.
                sqlParameters.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // sup_no is compared with =, so no % is added.
                sqlParameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameters;
        }
    }

    /// <summary>
    /// One report row; property names repeat the query's column aliases, and work_date is
    /// serialized through EvmetorDateTimeConverter.
    /// </summary>
    public class RptCustomerFundsQueryAlreadyCollectionDetailDTO : BaseReportDTO
    {
        public String supcust_no { get; set; }
        public String sup_name { get; set; }
        public String sheet_no { get; set; }
        public String confirm_man { get; set; }
        public String pay_name { get; set; }
        /// <summary>
        /// The amounts are nullable so that a NULL coming from the query can be held.
        /// </summary>
        public decimal? should_amt { get; set; }
        public decimal? other_amt { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
    }
}
