/*
 * Builds the SQL and parameters for a report that totals sales by salesperson and day.
 * GetSqlString returns the query text and GetParams returns the values for its placeholders. Both
 * test the same condition keys in the same way, so each @name appended to the WHERE text has a
 * matching parameter. If the two tests drift apart, the query names a parameter that was never
 * supplied. GetSumSqlString and GetDefaultSort give the totals expression and the default ordering
 * over the query's output columns.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员日账汇总
    /// </summary>
    public class RptSaleManBillDaySumAppService : BaseReportAppService<RptSaleManBillSumDTO>
    {
        /// <summary>
        /// {0} in the query is replaced with the WHERE clause built below; it filters t_rm_saleflow
        /// rows before grouping.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups t_rm_saleflow by raw sale_man, day, sell_way and flow_no, and
            // maps sale_man as follows: NULL and '999' both become '9999', and '' becomes '999'.
            // It then left-joins each flow's CHG payments, matched on flow_no and sell_way, and
            // the outer query collapses the result to salesperson and day. sell_way 'B' is
            // subtracted and 'C' adds quantity but no money, so A 10 plus B 3 gives all_money 7.
            // real_amt is all_money minus chg_amt, so 100 with a 5 CHG payment gives 95.
            string sqlString = @" 
                select  sale_man,sale_name,oper_date,
                sum(sale_money) as sale_money,
                sum(sale_qty) as sale_qty,
                sum(ret_money) as ret_money,
                sum(ret_qty) as ret_qty,
                sum(giv_qty) as giv_qty,
                sum(all_money) as all_money,
                sum(all_qty) as all_qty ,
                sum(round(isnull(b.pay_amount,0.00),4)) AS chg_amt,
                SUM(round(isnull(a.all_money,0.00),4)) - sum(round(isnull(b.pay_amount,0.00),4)) as real_amt 
                from 
                (SELECT  ( CASE ISNULL(a.sale_man, '999') WHEN '' THEN '999' WHEN '999' THEN '9999' ELSE a.sale_man END ) AS sale_man ,                        
                        ISNULL(( SELECT sale_name
                                 FROM   t_rm_saleman
                                 WHERE  a.sale_man = t_rm_saleman.sale_id
                               ), '默认营业员') AS sale_name , sell_way,flow_no,
                        CONVERT(varchar(10),a.oper_date,20) as oper_date,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_money ELSE 0 END) AS sale_money ,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_qnty ELSE 0 END) AS sale_qty , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_money ELSE 0 END) AS ret_money , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_qnty ELSE 0 END) AS ret_qty , 
                        SUM(CASE a.sell_way WHEN 'C' THEN a.sale_qnty ELSE 0 END) AS giv_qty ,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) AS all_money ,
                        SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS all_qty 
                       FROM    t_rm_saleflow a     {0}
                GROUP BY a.sale_man,CONVERT(varchar(10),a.oper_date,20), sell_way,flow_no
                )a  
                left join 
                (
                select flow_no,sell_way,sum(sale_amount) as sale_amount,sum(CASE  sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 *  pay_amount ELSE  pay_amount END) as pay_amount from t_rm_payflow 
                where pay_way='CHG' group by flow_no,sale_amount,sell_way
                ) b 
                on a.flow_no =b.flow_no and a.sell_way= b.sell_way 
                group by sale_man,sale_name,oper_date ";

            // Every appended condition starts with " AND ", which the "WHERE 1=1" prefix at the
            // end relies on.
            StringBuilder sb = new StringBuilder();
            // This test must stay the same as the beginDate test in GetParams, or @beginDate is
            // referenced without a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates are compared as 'yyyy-MM-dd' text against DateTime parameters, so SQL
                // Server converts between the two.
                sb.Append(" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The 'yyyy-MM-dd' text converts to midnight of that day, so an @endDate anywhere
                // on the same day keeps that day's rows.
                sb.Append(" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of branch_no are matched against the prefix
                // pattern, so input "00012" becomes "00012%" and can never match.
                sb.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This compares the raw column, not the '999'/'9999' mapped value shown in the
                // output.
                sb.Append(" AND a.sale_man LIKE @sale_man");
            }

            // Operator "1001" skips every store restriction below; other operators are limited by
            // their login kind.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                // Any branch other than "0000" is treated as a store login, whatever isAreaLogin
                // says.
                if (currentBranchNo != "0000")//门店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A head store sees its own branches plus itself when its trade_type
                            // is '1'; grantBranch is put into the SQL as text.
                            sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // A store that is not a header sees only rows whose first four branch
                            // characters equal grantBranch.
                            sb.Append(" AND left(a.branch_no,4)=" + grantBranch + "");
                        }
                    }
                    else
                    {
                        // No granted store yields "1=2", so the report returns no rows.
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//区域登录
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch goes straight inside IN(...), so it must already be a
                        // SQL-ready comma list.
                        sb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        // Area logins exclude stores with trade_type '1' even when granted.
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Head office sees only stores directly under '0000' that are not
                        // trade_type '1'; grantBranch only decides between this and no rows.
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");

                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }

            }

            // "1=1" lets each built condition keep its leading AND.
            string whereCondition = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // string.Format fills {0}; any other brace added to sqlString would make Format throw.
            string mainSqlString = string.Format(sqlString, whereCondition);

            return mainSqlString;
        }

        /// <summary>
        /// These aggregates reuse the outer query's column names to build a totals row across all
        /// salesperson-day rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(ret_qty) AS ret_qty,SUM(ret_money) AS ret_money,SUM(giv_qty) AS giv_qty,SUM(all_qty) AS all_qty,SUM(all_money) AS all_money,SUM(chg_amt) as chg_amt,SUM(real_amt) as real_amt";
        }

        /// <summary>
        /// Rows are ordered by salesperson, with the newest day first within each salesperson.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_man asc,oper_date desc";
        }

        /// <summary>
        /// 获取自定义参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The time part of the parsed value is kept, but the query compares only day text
                // against it.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // An unparseable begin date falls back to 1900-01-01, which drops no earlier rows.
                DateTime tmpBTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    tmpBTime = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", tmpBTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // Year 9999 is the value used when endDate parses to null, so no later rows are
                // dropped.
                DateTime tmpDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end date of today or later uses the supplied time when there is one;
                    // otherwise the day is taken through 23:59:59.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        tmpDateTime = time.Value;
                    }
                    else
                    {
                        // An end date at midnight plus 23:59:59 covers the whole of that day.
                        tmpDateTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", tmpDateTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes this a prefix match against the four-character store code.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Salesperson matches by prefix here, unlike the exact match in the commission
                // report.
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // The parameters are matched to placeholders by name, so their order in the list does
            // not matter.
            return parms;
        }
    }
}
