/*
 * Builds the SQL for a detail report of internal flow rows whose trans_no is 'FL', with one row
 * per flow record joined to its branch. GetSqlString produces the query text, with optional date
 * and branch filters written as named parameters, plus a data-permission clause chosen from the
 * login operator, branch and area flag. GetParams supplies values for those parameters, so both
 * methods must test the same condition keys in the same way. Otherwise the SQL names a parameter
 * that was never added. GetSumSqlString and GetDefaultSort give the base report service the total
 * columns and the sort column, and FLSheetReportDetailDTO holds each result row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FLSheetReportDetailAppService : BaseReportAppService<FLSheetReportDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} placeholder takes the whole WHERE clause built below. no_pay_amt is the
            // outstanding part of each row; for example, should_amt 100 and already_amt 30 give
            // 70. Style 121 cut to char(10) keeps only the yyyy-mm-dd part of acc_date.
            string sp_sql = @" 
               SELECT t_bd_branch_info.branch_no,   
                          t_bd_branch_info.branch_name,   
                          t_fm_internal_flow.should_amt,   
                          t_fm_internal_flow.already_amt,
                          no_pay_amt = should_amt - already_amt,
                          t_fm_internal_flow.fl_amt,  
                          t_fm_internal_flow.voucher_no,   
                          t_fm_internal_flow.oper_date,
                          t_fm_internal_flow.other1,                             
                          convert(char(10),t_fm_internal_flow.acc_date,121) as acc_date,   
                          t_fm_internal_flow.pay_date
                     FROM t_fm_internal_flow,  
                          t_bd_branch_info  
                    {0}";
            StringBuilder sb = new StringBuilder();
            // These two clauses are always appended, so the builder is never empty and the query
            // always gets a WHERE clause.
            sb.Append(" AND t_fm_internal_flow.supcust_no = t_bd_branch_info.branch_no");
            sb.Append(" AND t_fm_internal_flow.trans_no = 'FL'");
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_fm_internal_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_fm_internal_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value bound to @branch_no ends in '%' (see GetParams), so this is a prefix
                // match on supcust_no.
                sb.Append(" AND t_fm_internal_flow.supcust_no like @branch_no");
            }
            // grantBranches is spliced into the SQL as raw text below, not bound as a parameter,
            // so its value must already be valid SQL after '=' or inside IN(...).
            string grantBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every permission clause and sees all branches the other
            // filters allow.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // A header branch sees the branches listed under it plus a trade_type '1'
                        // branch with its own number; any other branch sees only flows whose first
                        // four characters of supcust_no equal the granted value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranches);
                        }
                        else
                        {
                            sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4)={0}", grantBranches);
                        }
                    }
                    else
                    {
                        // With no granted branches, "1=2" makes the query return no rows, so the
                        // report is empty instead of unfiltered.
                        sb.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        sb.AppendFormat(" AND left(t_fm_internal_flow.supcust_no,4) IN({0})", grantBranches);
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For "0000" without an area login, grantBranches only decides between the
                    // exclusion below and no rows; its content is not used in the SQL.
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        sb.Append(" AND left(t_fm_internal_flow.supcust_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }

            // "1=1" lets every collected clause start with " AND".
            string strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sqlString = string.Format(sp_sql, strWhere);
            return sqlString;
        }
        protected override string GetSumSqlString()
        {
            // The SUM expressions use the column aliases of the detail query, so their names must
            // stay in step with sp_sql.
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            // These checks mirror the ones in GetSqlString, so a parameter is added exactly when
            // its placeholder was written.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dts = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, the start falls back to 1900-01-01, which lets
                // the lower bound pass every row.
                DateTime ds = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dts != null)
                {
                    ds = dts.Value;
                }
                paras.Add(new SqlParameter("@beginDate", ds));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dts = conditions["endDate"].ToObject<DateTime?>();
                // If the token converts to null, the end falls back to the start of year 9999,
                // which in effect leaves the upper bound open.
                DateTime? de = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dts != null)
                {
                    //当天的日期，取服务器当前的时间，比如时间是14:57:30，取值size:124，查不到流水明细，查询截止时间比业务发生时间小
                    if (DateTime.Compare(dts.Value,DateTime.Now.Date)>=0 && time != null)
                    {
                        de = time.Value;
                    }
                    else
                    {
                        // For a past day, the bound is pushed to the end of that day; an end date
                        // at 00:00:00 becomes 23:59:59 on the same day, so the whole day's flows
                        // are included.
                        de = dts.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paras.Add(new SqlParameter("@endDate", de));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch code gets a trailing '%' for the LIKE prefix match; "01"
                // becomes "01%" and matches "0101".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }
    }


    /// <summary>
    /// Property names match the column aliases in the SELECT, which is how each result row fills
    /// this DTO.
    /// </summary>
    public class FLSheetReportDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string voucher_no { get; set; }
        public string other1 { get; set; }
        public Decimal? should_amt { get; set; }
        public Decimal? already_amt { get; set; }
        public Decimal? no_pay_amt { get; set; }
        public Decimal? fl_amt { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
    }
}
