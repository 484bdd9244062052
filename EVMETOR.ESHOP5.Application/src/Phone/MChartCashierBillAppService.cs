/*
 * Builds a one-row cashier summary over t_rm_payflow. The inner query groups payments by branch,
 * operator, sell_way, pay way and rate. The outer query sums those groups into real_amt, sale_amt,
 * ret_amt and send_amt. GetSqlString fills the {0} slot with optional date, branch and cashier
 * filters plus an access filter chosen from the operator and the login branch. GetParams adds each
 * @ parameter under the same non-blank test that adds its clause, so the two methods must be
 * changed together.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Text;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MChartCashierBillAppService : BasePhoneReportAppService<MChartCashierBillDTO>
    {
        #region 数据查询sql

        /// <summary>
        /// 获取sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,string currentBranchNo,string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {


            // For each payment row, real_amt counts pay_amount with sell_way B and D negated.
            // sale_amt counts only A as positive and D as negative: pay_flag '1' uses the raw
            // amount, and other flags scale it by rate, with a missing rate taken as 1. For
            // example, pay_amount 100 at rate 0.5 adds 50 for A and -50 for D. ret_amt scales B
            // rows by rate. Because the outer query sums every group, the grouping does not change
            // the totals.
            string sql = @" 
SELECT  SUM(real_amt) AS real_amt ,
        SUM(sale_amt) AS sale_amt ,
        SUM(ret_amt) AS ret_amt,
        SUM(send_amt) AS send_amt
FROM    ( SELECT LEFT(a.branch_no,4) AS branch_no ,
                    c.branch_name,
                    a.oper_id ,
                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN -a.pay_amount
                          WHEN 'D' THEN -a.pay_amount
                          ELSE a.pay_amount
                        END) AS real_amt ,
                    SUM(CASE b.pay_flag
                          WHEN '1' THEN ( CASE a.sell_way
                                            WHEN 'A' THEN a.pay_amount
                                            WHEN 'D' THEN -a.pay_amount
                                            ELSE 0
                                          END )
                          ELSE ( CASE a.sell_way
                                   WHEN 'A'
                                   THEN a.pay_amount * ISNULL(b.rate, 1)
                                   WHEN 'D'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   ELSE 0
                                 END )
                        END) AS sale_amt ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN a.pay_amount * ISNULL(b.rate, 1)
                          ELSE 0
                        END) AS ret_amt,
                    SUM(CASE a.sell_way
                          WHEN 'C' THEN a.pay_amount * ISNULL(b.rate, 1)
                          ELSE 0
                        END) AS send_amt
          FROM      t_rm_payflow a
                    LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
                    LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
                    LEFT JOIN t_bd_branch_area d on c.branch_clsno = d.branch_clsno             
           WHERE 1=1  AND a.sell_way <> 'C' AND a.pay_way NOT IN('RPA','GIF') AND b.pay_flag IN ( '0', '1', '6' ) AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL ) 
           {0} 
              AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)
          GROUP BY  
                    LEFT(a.branch_no,4) ,
                    c.branch_name,
                    a.oper_id ,
                    a.sell_way ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                    b.rate
        ) S";
            StringBuilder sbWhere=new StringBuilder ();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch is matched on its first four characters, and GetParams appends %,
                // which makes this a prefix match.
                sbWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }
            if (conditions.ContainsKey("cashier_no") && !string.IsNullOrEmpty(conditions["cashier_no"].ToObject<string>().Trim()))
            {
                // Rows without a cashier_no are matched by their oper_id instead.
                sbWhere.Append(" AND isnull(a.cashier_no,a.oper_id) LIKE @cashier_no ");
            }
           
            string grantbranch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no access filter, only the optional date, branch and cashier
            // filters.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(grantbranch))
                    {
                        // These filters test c.branch_no from the left-joined branch table. A
                        // payment whose branch has no t_bd_branch_info row gets NULL there and is
                        // dropped for every operator except "1001".
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header login sees the branches it heads, plus grantbranch itself
                            // when its trade_type is '1'.
                            sbWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ") )");
                        }
                        else
                        {
                            // Any other branch login sees only the prefix equal to grantbranch,
                            // which is concatenated into the SQL text.
                            sbWhere.Append(" AND left(c.branch_no,4)=" + grantbranch);
                        }
                    }
                    else
                    {
                        // An always-false condition makes an empty grant return no rows.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {

                    if (!String.IsNullOrEmpty(grantbranch))
                    {
                        // Area login at head office: the prefix must be in the grantbranch list,
                        // and the next clause removes trade_type '1' branches.
                        sbWhere.Append(" AND left(c.branch_no,4) IN(" + grantbranch + ")");
                        sbWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总管看不见 配送中心、调拨(发货中心、退货中心)和加工中心
                    if (!String.IsNullOrEmpty(grantbranch))
                    {
                        // grantbranch only chooses between this filter and 1=2; its value is not
                        // used in the clause.
                        sbWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                    

                }
            }

     

        // {0} sits before the pay_way CHG test, and every fragment starts with AND, so the filters
        // join the inner WHERE; an empty builder leaves it unfiltered.
        string sqlStr = string.Format(sql, sbWhere);
            return sqlStr;
        }


        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? now = System.DateTime.Now;
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to a fixed early sentinel, so the bound
                // still binds and excludes nothing.
                DateTime? startTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime queryStartTime = new DateTime(1900, 1, 1);

                if (startTime.HasValue)
                {
                    queryStartTime = startTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", queryStartTime) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? queryEndDate = conditions["endDate"].ToObject<DateTime?>();
                // If the end converts to null, a far-future sentinel is kept, which leaves the
                // range open.
                DateTime queryEndTime = new DateTime(9999, 1, 1);

                if (queryEndDate.HasValue)
                {
                    // An end at or after the current moment is clamped to now.
                    if (DateTime.Compare(queryEndDate.Value, System.DateTime.Now) >= 0 && now != null)
                    {
                        queryEndTime = now.Value;
                    }
                    else
                    {
                        // An end that carries a time of day is used exactly.
                        if (queryEndDate.Value.TimeOfDay.Ticks > 0)
                        {
                            queryEndTime = queryEndDate.Value;
                        }
                        else
                        {
                            // A bare date at midnight is widened to 23:59:59 of that day, so the
                            // whole day is included.
                            queryEndTime = queryEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }

                parms.Add(new SqlParameter("@endDate", queryEndTime) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 cuts the sent value to eight characters, so up to seven input characters
                // keep the % wildcard.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }


            if (conditions.ContainsKey("cashier_no") && !string.IsNullOrEmpty(conditions["cashier_no"].ToObject<string>().Trim()))
            {
                // Size 4 leaves room for three input characters plus %; longer cashier numbers
                // lose the wildcard and are cut to four characters.
                parms.Add(new SqlParameter("@cashier_no", conditions["cashier_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 4 });
            }
            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // An empty string supplies no default sort column.
            return String.Empty;
        }
        #endregion
    }


}
