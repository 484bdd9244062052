/*
 * Builds a customer funds summary query as a UNION of two row kinds, both limited to customers
 * flagged 'C'. The first kind is approved 'RP' settlement sheets from t_fm_recpay_master, grouped
 * per sheet over their detail lines. The second is 'RC' prepayment flow rows joined to their
 * charge sheets. GetSqlString fills one condition builder per half of the union, and GetParams
 * binds the shared @beginDate, @endDate and @sup_no used by both. The settlement half filters
 * dates on work_date and the prepayment half on acc_date, so one date range selects by different
 * columns in each half.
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
   /// Rows map onto RptCustomerFundsQuerySummaryDTO by column alias; the DTO's pay_way has no
   /// matching column here.
   /// </summary>
   public class RptCustomerFundsQuerySummaryAppService : BaseReportAppService<RptCustomerFundsQuerySummaryDTO>
    {
       /// <summary>
       /// {0} receives wheresql2 and {1} receives wheresql1, so the builders' numbers are the
       /// reverse of their placeholder positions.
       /// </summary>
       protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 
           // UNION needs both halves to list the same twelve columns in the same order. Each half
           // fills the columns it lacks with constants: already_amt and no_pay_amt are 0.0 for
           // settlement rows, and other_amt is 0.0 for prepayment rows. UNION also drops rows that
           // are identical in every column. A settlement row's other_amt sums its detail lines
           // with NULL as 0, e.g. 5, NULL and 3 give 8, while sheet_amt is taken once through the
           // GROUP BY. TOP 1 keeps pay_name to a single value.
           var sqlstr = @" select * from (
                        SELECT  a.sheet_no ,
                            sheet_type = '结算单' ,
                            a.supcust_no ,
                            b.sup_name ,
                            a.work_date ,--审核日期
                            confirm_man = dbo.fn_get_oper_name(a.confirm_man) ,--审核人
                            a.sheet_amt AS should_amt ,---收款金额
                            already_amt = 0.0 ,  ---应收  
                            no_pay_amt = 0.0 ,---未收
                            SUM(ISNULL(c.other_amt, 0)) AS other_amt ,--优惠金额
                            ( SELECT TOP 1
                                        '[' + d.pay_way + ']' + d.pay_name
                              FROM      t_bd_payment_info AS d
                              WHERE     pay_flag = '2'
                                        AND d.pay_way = a.pay_way
                            ) AS pay_name ,
                            a.memo 
                    FROM    t_fm_recpay_master a ,
                            t_fm_recpay_detail c ,
                            t_bd_supcust_info b
                    WHERE   a.trans_no = 'RP'
                            AND a.approve_flag = '1'
                            AND a.sheet_no = c.sheet_no
                            AND b.supcust_flag = 'C'
                            AND a.supcust_no = b.supcust_no
                    {0}
                    GROUP BY a.sheet_no ,
                            a.supcust_no ,
                            b.sup_name ,
                            a.work_date ,
                            a.confirm_man ,
                            a.sheet_amt ,
                            a.pay_way ,a.memo
                    UNION 
                       SELECT   sheet_no = a.voucher_no ,
                                sheet_type = '客户预收款' ,
                                t_bd_supcust_info.supcust_no ,
                                t_bd_supcust_info.sup_name ,
                                work_date = a.acc_date ,
                                confirm_man = dbo.fn_get_oper_name(m.confirm_man) ,--审核人                                
                                a.should_amt , --应收  
                                a.already_amt ,  ---应收  
                                ( a.should_amt - a.already_amt ) AS no_pay_amt ,---未收
                                other_amt = 0.0 ,
                                pay_name = '[' + m.pay_way + ']' + p.pay_name ,
                                m.memo
                       FROM     t_fm_recpay_flow a ,
                                t_bd_supcust_info ,
                                t_fm_charge_master m
                                LEFT JOIN t_bd_payment_info p ON p.pay_way = m.pay_way
                                                                 AND p.pay_flag = '2'
                       WHERE    a.supcust_no = t_bd_supcust_info.supcust_no
                                AND a.voucher_no = m.sheet_no
                                AND a.trans_no IN ( 'RC' )
                                AND t_bd_supcust_info.supcust_flag = 'C'
                    {1}
                ) yy where 1=1 ";
            // Both halves alias their main table as a, so a condition text is valid in either
            // half. wheresql1 carries acc_date conditions for the prepayment half; wheresql2
            // carries work_date conditions for the settlement half.
            var wheresql1 = new StringBuilder();
            var wheresql2 = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresql2.Append(" AND a.work_date >= @beginDate ");
                wheresql1.Append(" AND a.acc_date >= @beginDate ");
            }

             if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresql2.Append(" AND a.work_date <= @endDate ");
                wheresql1.Append(" AND a.acc_date <= @endDate ");
            }

            // The supplier filter goes to both halves. This report has no branch_no or memo
            // filter, so GetParams binds neither.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                 wheresql1.Append(" AND a.supcust_no = @sup_no");
                    wheresql2.Append(" AND a.supcust_no = @sup_no");
            }

            #region 数据权限

            //获取当前人的权限
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips branch scoping entirely and sees every branch. The scoping below
            // is built in wheresql1 and then copied to wheresql2 on the settlement sheet's
            // branch_flag, so it limits both row kinds.
            var scopeStart = wheresql1.Length;
            // Every non-1001 path appends exactly one condition to wheresql1, either a branch
            // restriction or 1=2, and that single condition is what gets copied after the region.
            // An empty grant therefore empties both halves.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For a header branch, rows are kept whose prefix is any branch with
                        // branch_header equal to the grant, or the grant itself when its
                        // trade_type is '1'. The grant text is inserted unquoted.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            wheresql1.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            wheresql1.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        wheresql1.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {//总部账套的地区账号

                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // The grant is placed inside IN(...), so it is expected to be a
                        // comma-separated list of values.
                        wheresql1.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranch);
                    }
                    else
                    {
                        wheresql1.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部账套
                {
                    // Reached only for a "0000" login with isAreaLogin false. Only whether the
                    // grant is empty matters. Rows are dropped when their prefix is a branch with
                    // a header other than '0000' or with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wheresql1.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' or trade_type='1') )");
                    }
                    else
                    {
                        wheresql1.Append(" AND 1=2");
                    }
                }
            }

            #endregion 数据权限
            // Only text appended since scopeStart is copied, so the date and supplier conditions
            // already in wheresql1 are not added to wheresql2 a second time. The subqueries use an
            // unprefixed branch_no, so Replace changes only the leading column, e.g. " AND
            // left(a.branch_no,4)=X" becomes " AND left(a.branch_flag,4)=X".
            wheresql2.Append(wheresql1.ToString(scopeStart, wheresql1.Length - scopeStart).Replace("a.branch_no", "a.branch_flag"));

            // The argument order must match the placeholders: settlement conditions first,
            // prepayment conditions second.
            var sql = string.Format(sqlstr,wheresql2.ToString(),wheresql1.ToString());
            return sql;
        }

        /// <summary>
        /// other_amt is nonzero only on settlement rows, and already_amt and no_pay_amt only on
        /// prepayment rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(should_amt) AS should_amt,SUM(other_amt) AS other_amt,SUM(already_amt) AS already_amt,
                     SUM(no_pay_amt) AS no_pay_amt";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }

        /// <summary>
        /// Only the three placeholders GetSqlString can emit are bound here; each one serves both
        /// halves of the union.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields no value, the lower bound falls back to the year 1900.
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
                var endDateValue = new DateTime(9999, 1, 1);
                if (endDate.HasValue)
                {
                    // With an end date of today or later and a time supplied, that moment is the
                    // bound. Otherwise the end date's midnight is pushed to 23:59:59 so the whole
                    // day counts.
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

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }

            return paramsList;
        }
    }
}
