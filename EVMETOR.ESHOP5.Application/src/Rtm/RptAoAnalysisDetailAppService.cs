/*
 * Produces a report of approved cash sheet fee lines, one row per detail line, with branch,
 * payment method, fee names and a signed fee amount. GetSqlString and GetParams both read the same
 * conditions dictionary, so each optional filter adds SQL text in one and a matching SqlParameter
 * in the other. Dates and the branch and fee code prefixes come from that dictionary, while the
 * user's branch scope comes from the login context. GetSumSqlString and GetDefaultSort supply the
 * total expression and the sort column for the BaseReportAppService overrides.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商超费用统计明细 service
    /// </summary>
    public class RptAoAnalysisDetailAppService : BaseReportAppService<RptAoAnalysisDetailDTO>
    {
        /// <summary>
        /// Builds the report SQL for approved cash sheets joined to their details. Filters are
        /// added only for conditions that are present and not blank, and each filter must match a
        /// parameter added in GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
           bool isAreaLogin, string currentAreaNo)
        {
            // The {0} placeholder receives the whole WHERE clause. Master and detail are listed
            // with a comma, so the rows are linked only by the sheet_no condition added below;
            // without it every detail would pair with every master. Each fee_amount is multiplied
            // by the master's inout_flag, so its sign follows the sheet.
            string tableSql = @" 
               SELECT  sheet_no = t_fm_cash_master.sheet_no ,
                       trans_no = t_fm_cash_master.trans_no ,
                       branch_no = t_fm_cash_master.branch_no ,
                       branch_name = ( SELECT  branch_name
                                       FROM    t_bd_branch_info
                                       WHERE   branch_no = t_fm_cash_master.branch_no
                                     ) ,
                       voucher_no = t_fm_cash_master.voucher_no ,
                       order_man = t_fm_cash_master.order_man ,
                       dbo.fn_get_oper_name(t_fm_cash_master.order_man) AS order_mans ,
                       pay_way = t_fm_cash_master.pay_way ,
                       pay_wayName = ( SELECT  pay_name
                                       FROM    t_bd_payment_info
                                       WHERE   pay_flag = '2'
                                               AND t_bd_payment_info.pay_way = t_fm_cash_master.pay_way
                                     ) ,
                       coin_no = t_fm_cash_master.coin_no ,
                       approve_flag = t_fm_cash_master.approve_flag ,
                       oper_id = t_fm_cash_master.oper_id ,
                       oper_date = t_fm_cash_master.oper_date ,
                       confirm_man = t_fm_cash_master.confirm_man ,
                       work_date = t_fm_cash_master.work_date ,
                       memo = t_fm_cash_master.memo ,
                       memo2 = t_fm_cash_master.memo2 ,
                       detail_memo = t_fm_cash_detail.memo ,
                       fee_code = t_fm_cash_detail.fee_code ,
                       fee_name = ( SELECT code_name
                                    FROM   t_bd_base_code
                                    WHERE  code_id = t_fm_cash_detail.fee_code
                                           AND type_no = 'IN'
                                  ) ,
                       fee_amount = ( t_fm_cash_detail.fee_amount*t_fm_cash_master.inout_flag )
               FROM    t_fm_cash_master ,
                       t_fm_cash_detail
               {0}";

            // Every piece appended here starts with AND, because the final clause is prefixed with
            // WHERE 1=1.
            StringBuilder where = new StringBuilder();
            where.Append(" AND t_fm_cash_master.sheet_no = t_fm_cash_detail.sheet_no ");
            where.Append(" AND t_fm_cash_master.approve_flag = '1'");
            // The check must match the one in GetParams exactly, or the SQL will name a parameter
            // that was never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                where.Append(" AND t_fm_cash_master.work_date >= @beginDate ");
            }

            // The bound is inclusive. GetParams may widen a date-only end to the last second of
            // that day, or replace it with the supplied time.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                where.Append(" AND t_fm_cash_master.work_date <= @endDate ");
            }


            // GetParams appends %, so this is a prefix match on branch_no rather than an equality
            // test.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                where.Append(" AND t_fm_cash_master.branch_no LIKE @branch_no");
            }

            // ISNULL turns a null fee code into an empty string before LIKE, so detail rows with
            // no fee code drop out of any non-empty fee_code filter.
            if (conditions.ContainsKey("fee_code") && !string.IsNullOrWhiteSpace(conditions["fee_code"].ToObject<string>()))
            {
                where.Append(" AND ISNULL(t_fm_cash_detail.fee_code, '') LIKE @fee_code");
            }

            // Branch scope for the user. Operator 1001 skips every scope filter below and sees all
            // branches.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
             
                // Only the operator check gates the three scope branches below; GetGrantBranch
                // runs for every user, including 1001.
                if (currentOperId != "1001")//管理员
                {
                    // For a login branch other than 0000, grantBranch is inserted directly into
                    // the SQL, and only the first four characters of t_fm_cash_master.branch_no
                    // are compared.
                    if (currentBranchNo != "0000")//总部登录
                    {
                        // An empty grant list adds "1=2", which returns no rows rather than every
                        // row.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            //如果登录门店是表头门店 则需查询门店授权和门店销售明细数据
                            if (IsBranchHeader(currentBranchNo))
                            {
                                where.AppendFormat(" AND left(t_fm_cash_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                            }
                            else
                            {
                                where.AppendFormat(" AND left(t_fm_cash_master.branch_no,4)={0}", grantBranch);
                            }
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        // The 0000 login with isAreaLogin set treats grantBranch as a list for IN,
                        // matched against the four-character branch prefix.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            where.AppendFormat(" AND left(t_fm_cash_master.branch_no,4) IN({0})", grantBranch);
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")
                    {
                        // The remaining 0000 case needs a non-empty grantBranch, but it does not
                        // use its value. It excludes branches whose branch_header is not 0000 and
                        // whose trade_type is not 5.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            where.Append(" AND left(t_fm_cash_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                        }
                        else
                        {
                            where.Append(" AND 1=2");
                        }
                    }
                }

            // The where builder always has content by now, so the WHERE clause is always emitted;
            // "1=1" lets every appended piece begin with AND.
            string whereString = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            // tableSql contains no braces apart from {0}, so string.Format has only the WHERE text
            // to insert.
            string sql = string.Format(tableSql, whereString);

            return sql;
        }



        /// <summary>
        /// Because fee_amount is already signed by inout_flag, this total is a net figure. For
        /// example, 100 on a sheet with inout_flag 1 and 30 on a sheet with inout_flag -1 sum to
        /// 70.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(fee_amount) AS fee_amount";
        }

        /// <summary>
        /// fee_code is one of the column aliases in the SELECT list, not a qualified table column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "fee_code";
        }

        /// <summary>
        /// Builds one parameter for each filter that GetSqlString adds. A condition key that is
        /// missing or blank adds neither the SQL text nor the parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                // A value that parses as null falls back to 1900-01-01, which keeps every earlier
                // row.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    begin = beginDate.Value;
                }

                list.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // When endDate parses to null, the upper bound stays at 9999-01-01, so the end
                // filter keeps every row.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time is supplied, that time is
                    // used as the upper bound instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Example: with endDate equal to today and a time of 14:30 supplied, rows
                        // are kept up to 14:30 rather than up to 23:59:59.
                        end = time.Value;
                    }
                    else
                    {
                        // Widens a date-only end to the last second of that day. Example:
                        // 2020-03-05 becomes 2020-03-05 23:59:59.
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", end));
            }


            // The value is trimmed before % is added. Example: " 01 " becomes "01%", which matches
            // branch numbers 01, 0101 and so on.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                // The trailing % turns the branch filter into a prefix match.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Same trim-and-prefix rule as branch_no. Example: "A1" becomes "A1%" for the LIKE on
            // the ISNULL'd fee code.
            if (conditions.ContainsKey("fee_code") && !string.IsNullOrWhiteSpace(conditions["fee_code"].ToObject<string>()))
            {
                list.Add(new SqlParameter("@fee_code", conditions["fee_code"].ToObject<string>().Trim() + "%"));
            }
            // The list can be empty when no optional condition is set. The SQL then has only the
            // fixed and scope filters, and these use no parameters.
            return list;
        }
    }
}
