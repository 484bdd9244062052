/*
 * Summarizes cashier payment records from t_rm_payflow per four-character branch, operator and
 * payment method, giving tendered, converted, sales and return amounts. GetSqlString fills the
 * query's {0} slot with fixed exclusions, optional date, branch and cashier filters, and the same
 * permission clause that the branch sale report uses. GetParams adds a parameter for each optional
 * filter under identical condition checks, so a filter and its parameter must be added or removed
 * together. The end date is widened to the end of the chosen day or capped at the current time.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Text;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;


namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptCashierBillAppservice : BasePhoneReportAppService<MRptCashierBillDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = "";
            StringBuilder sbWhere = new StringBuilder();

            #region 查询SQL

            // The inner query also groups by memo, and the outer query regroups without it, adding
            // together amounts that differ only by memo. pay_way LEV is merged into RMB. A WZF
            // payment whose payflow pay_flag is 0 and whose flow_no ends in -tk gets its own
            // pay_name. As an example of the sign rules, a B row of 50 at rate 1 yields real_amt
            // -50, rmb_amt -50, sale_amt 0 and ret_amt 50. real_amt stays in the tender currency.
            // rmb_amt and sale_amt multiply by rate unless the payment type's pay_flag is 1,
            // ret_amt always does, and a missing rate counts as 1.
            strSql = @" 
                 SELECT  branch_no ,
        branch_name,
        oper_id ,
        oper_name as cashier_name ,
      
        pay_name ,
        SUM(real_amt) AS real_amt ,
        SUM(rmb_amt) AS rmb_amt ,
        SUM(sale_amt) AS sale_amt ,
        SUM(ret_amt) AS ret_amt
FROM    ( SELECT    LEFT(a.branch_no,4) AS branch_no ,
                    c.branch_name,
                    a.oper_id ,
                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                   
                    REPLACE(a.pay_way, 'LEV', 'RMB') AS pay_way ,
                    (case 
                    when (a.pay_way+ a.pay_flag)='WZF0' and a.flow_no like '%-tk' then '退货反充值'
                    else REPLACE(b.pay_name, '零钱包存款', '人民币现金') end ) as pay_name ,
                    ISNULL(b.rate, 1) AS rate ,
                    SUM(CASE a.sell_way
                          WHEN 'B' THEN -a.pay_amount
                          WHEN 'D' THEN -a.pay_amount
                          ELSE a.pay_amount
                        END) AS real_amt ,
                    SUM(CASE b.pay_flag
                          WHEN '1' THEN ( CASE a.sell_way
                                            WHEN 'B' THEN -a.pay_amount
                                            WHEN 'D' THEN -a.pay_amount
                                            ELSE a.pay_amount
                                          END )
                          ELSE ( CASE a.sell_way
                                   WHEN 'B'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   WHEN 'D'
                                   THEN -a.pay_amount * ISNULL(b.rate, 1)
                                   ELSE a.pay_amount * ISNULL(b.rate, 1)
                                 END )
                        END) AS rmb_amt ,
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
                        END) AS ret_amt
          FROM      t_rm_payflow a
					LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
                    LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
					where (1=1)                      
          {0}
          GROUP BY  LEFT(a.branch_no,4) ,
                    c.branch_name,
                    a.oper_id ,
                  
                    a.memo ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                    (case 
                    when (a.pay_way+ a.pay_flag)='WZF0' and a.flow_no like '%-tk' then '退货反充值'
                    else REPLACE(b.pay_name, '零钱包存款', '人民币现金') end ) ,
                    b.rate
        ) S
GROUP BY branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
      
        pay_way ,
        pay_name ,
        rate
                ";

            #endregion

            #region 拼接where条件
            // The fixed filters come first. Rows with a null sell_way are dropped along with C,
            // because <> yields unknown for null. The pay_flag test on the left-joined payment
            // table discards payflow rows with no matching payment type, so that join acts as an
            // inner join. The memo test keeps rows with a null memo, which <> alone would drop.
            sbWhere.Append(" AND a.sell_way <> 'C'");

            //预购单取款和顶机上下积分不计入回收款中
            sbWhere.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");

            //状态为可用或终态的
            sbWhere.Append(" AND b.pay_flag IN ( '0', '1', '6' )");

            //排除预约单的480付款
            sbWhere.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");

            // Each optional filter is added only when its condition is present and non-blank, the
            // same check GetParams uses. Adding a filter here without its parameter leaves an
            // undeclared variable in the SQL.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }
            // Matches a prefix of the four-character branch code; GetParams appends the %.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }

            // Filters on cashier_no, falling back to oper_id when cashier_no is null.
            if (conditions.ContainsKey("cashier_no") && !string.IsNullOrEmpty(conditions["cashier_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND isnull(a.cashier_no,a.oper_id) LIKE @cashier_no ");
            }

            // The permission rules match those of the branch sale report. Operator 1001 is
            // unrestricted, an empty grant appends AND 1=2 and returns nothing, and grantBranch is
            // spliced in as SQL text, so it must already have valid literal syntax.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header login sees the branches headed by the grant, plus the granted
                        // branch itself when its trade_type is 1.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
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
                        sbWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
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
                        // A plain 0000 login excludes branches headed by another code and all
                        // branches with trade_type 1.
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // string.Format would read any other brace in the SQL as a format placeholder.
            string result = string.Format(strSql, sbWhere.ToString());

            return result;
        }
        /// <summary>
        /// Builds parameters under the same condition checks that GetSqlString uses for its
        /// filters. Branch and cashier values get a trailing % for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            //获取当前日期
            DateTime? sysDate = DateTime.Now;

            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
                // The 1900 and 9999 defaults apply only when the token converts to null.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begindate != null)
                {
                    beginDate = begindate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginDate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? enddate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // A past end date given at midnight becomes 23:59:59 of that day, so the query's
                // a.oper_date <= @endDate covers the whole day. An end at or after now is capped
                // at sysDate, which is taken when the method starts.
                if (enddate != null)
                {
                    //选择的时间大于等于当前时间
                    if (DateTime.Compare(enddate.Value, DateTime.Now) >= 0 && sysDate != null)
                    {
                        endDate = sysDate.Value;
                    }
                        //选择的时间日期小于当前时间
                    else
                    {
                        //如果时分秒为0，则用选择的时间+后面的运算时间
                        if (enddate.Value.TimeOfDay.Ticks <= 0)
                        {
                            endDate = enddate.Value;
                            endDate = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        else//如果固定时间则取该时间
                        {
                            endDate = enddate.Value;
                        }
                    }
                }

                parms.Add(new SqlParameter("@endDate", endDate) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 leaves room for a full four-character code plus the %.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("cashier_no") && !string.IsNullOrEmpty(conditions["cashier_no"].ToObject<string>().Trim()))
            {
                // Size 4 truncates the value. A cashier code of 1 to 3 characters keeps its % and
                // matches as a prefix, but a four-character code loses the % and matches exactly.
                parms.Add(new SqlParameter("@cashier_no", conditions["cashier_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 4 });
            }
            return parms;
        }
        protected override string GetDefaultSort()
        {
            return "branch_no asc";//默认排序字段

        }
    }
    /// <summary>
    /// Property names equal the query's column aliases, with cashier_name taken from oper_name.
    /// sale_amt nets sell_way A against D, and ret_amt is the positive total of B rows.
    /// </summary>
    public class MRptCashierBillDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 收银员
        /// </summary>
        public string cashier_name { get; set; }
        /// <summary>
        /// 实收
        /// </summary>
        public decimal? real_amt { get; set; }
        /// <summary>
        /// 销售
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 退货
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_name { get; set; }
    }
}
