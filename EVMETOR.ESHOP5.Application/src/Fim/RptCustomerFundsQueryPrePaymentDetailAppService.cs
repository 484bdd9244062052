/*
 * Builds the SQL and parameters for a customer prepayment detail report. The query joins flow rows
 * with trans_no 'RC', customers flagged 'C', and the charge sheet whose sheet_no equals the flow's
 * voucher_no. GetSqlString assembles the WHERE clause from user filters and then limits rows by
 * the operator's branch grant. GetParams binds values for the @-named placeholders, applying the
 * same present-and-not-blank test to each key, so every placeholder it adds has a matching
 * parameter. Changing a condition in one method without the other leaves a placeholder unbound or
 * a parameter unused.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Fim
{
   /// <summary>
   /// Each result row maps onto RptCustomerFundsQueryPrePaymentDetailDTO by column alias, so the
   /// aliases selected below must keep the DTO's property names, such as no_pay_amt and pay_way.
   /// </summary>
   public class RptCustomerFundsQueryPrePaymentDetailAppService :  BaseReportAppService<RptCustomerFundsQueryPrePaymentDetailDTO>
    {  

      protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 
           // no_pay_amt is worked out per row as should_amt minus already_amt, e.g. 500 minus 200
           // gives 300. The LEFT JOIN attaches payment info to m only, so a charge sheet with no
           // payment row of pay_flag '2' is still listed. Under SQL Server's default null
           // concatenation, its pay_way then comes out NULL.
           var sqlstr = @" 
                        SELECT t_bd_supcust_info.supcust_no,   
                                 t_bd_supcust_info.sup_name,   
                                 t_fm_recpay_flow.should_amt, --应收  
                                 t_fm_recpay_flow.already_amt,  ---应收  
                               ( t_fm_recpay_flow.should_amt-t_fm_recpay_flow.already_amt) as no_pay_amt,---未收
                                 t_fm_recpay_flow.voucher_no,   
                                 t_fm_recpay_flow.acc_date,
                                 t_fm_recpay_flow.memo,
								 pay_way='['+m.pay_way+']'+p.pay_name
                            FROM t_fm_recpay_flow,   
                                 t_bd_supcust_info,
								 t_fm_charge_master m
							left join t_bd_payment_info p on p.pay_way=m.pay_way AND p.pay_flag='2'
                          {0}";
            // The FROM clause lists its tables with commas and no join condition. The first
            // conditions in this builder are what join them, so they must stay here; without them
            // the three tables would form a cross product.
            var wheresql = new StringBuilder();
            wheresql.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            wheresql.Append(" and t_fm_recpay_flow.voucher_no = m.sheet_no");
            wheresql.Append(" AND t_fm_recpay_flow.trans_no in ('RC')");
            wheresql.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");

            // A key that is present but blank is treated as absent, the same test GetParams
            // applies, so @beginDate is only referenced when a value for it will be bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }

             if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }

            // The LIKE becomes a prefix match because GetParams appends '%' to the branch value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.supcust_no = @sup_no");
            }

            // The LIKE is a starts-with match on memo, because GetParams appends '%' to the value.
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND t_fm_recpay_flow.memo like @memo");
            }

            #region 数据权限

            //获取当前人的权限
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch condition. For anyone else, a flow row's branch is
            // the first four characters of its branch_no, and an empty grant appends 1=2, which
            // returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch, rows are kept whose prefix is any branch with
                        // branch_header equal to the grant, or the grant itself when its
                        // trade_type is '1'. The grant text is placed unquoted, so it must already
                        // be valid SQL.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            wheresql.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // A non-header branch only sees rows whose four-character prefix
                            // equals the grant.
                            wheresql.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {//总部账套的地区账号

                    // Here the grant is placed inside IN(...), so it is expected to hold a
                    // comma-separated list, e.g. two codes give IN(x,y).
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wheresql.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部账套
                {
                    // Reached only for a "0000" login with isAreaLogin false. Only whether the
                    // grant is empty matters. Rows are dropped when their prefix is a branch with
                    // a header other than '0000' or with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wheresql.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");
                    }
                    else
                    {
                        wheresql.Append(" AND 1=2");
                    }
                }
            }

            #endregion 数据权限

            // wheresql always holds the join conditions, so this always takes the WHERE branch.
            // The leading 1=1 lets every appended condition begin with AND.
            var where = wheresql.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresql.ToString()) : "";

            var sql = string.Format(sqlstr, where);
            return sql;
        }

        /// <summary>
        /// no_pay_amt refers to the computed alias, not a table column.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// time, when given, caps the end date for ranges that reach today; it is unused otherwise.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields no value, the lower bound falls back to the year 1900,
                // which in practice leaves it open.
                var startDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateValue = new DateTime(1900, 1, 1);
                if (startDate.HasValue)
                {
                    beginDateValue = startDate.Value;
                }
                paramsList.Add(new SqlParameter("@beginDate", beginDateValue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound of year 9999 applies only when the end date converts to
                // no value.
                var endDateValue = new DateTime(9999, 1, 1);
                if (endDate.HasValue)
                {
                    // With an end date of today or later and a time supplied, that moment becomes
                    // the bound, e.g. an end date of tomorrow and a time of 14:30 today cap rows
                    // at 14:30 today. Otherwise the end date's midnight is pushed to 23:59:59 so
                    // the whole day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateValue = time.Value;
                    }
                    else
                    {
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramsList.Add(new SqlParameter("@endDate", endDateValue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // For example, "01" becomes "01%", which matches 0101 and 01AB but not 1001.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // For example, "abc" becomes "abc%", so only memos that begin with it match.
                paramsList.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }

            return paramsList;
        }
    }
}
