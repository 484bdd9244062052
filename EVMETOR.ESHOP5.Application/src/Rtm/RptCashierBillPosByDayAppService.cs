/*
 * Builds the SQL for a daily cashier payment report from t_rm_payflow, plus its parameter list, on
 * top of BaseReportAppService. GetSqlString picks one of two query templates by the TradeVersions
 * system value. It then collects fixed filters, user-chosen filters and branch-permission filters
 * into one WHERE clause and formats that into the template's {0} slot. GetParams supplies the
 * @-named values under the same key and blank tests, so each @name placed in the SQL gets a
 * parameter. Rows are keyed by branch, operator, day, sell-way label and payment name and bind to
 * RptCashierBillPosByDayDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// The query, totals expression, default sort and parameters all come from the four overrides
    /// below; the type argument is the row type the results bind to.
    /// </summary>
    public class RptCashierBillPosByDayAppService : BaseReportAppService<RptCashierBillPosByDayDTO>
    {
        /// <summary>
        /// Read on every GetSqlString call to choose between the two query templates.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// conditions holds the filter values keyed by name; the operator, branch, area and
        /// area-login arguments feed only the permission filters at the end. Every filter goes into
        /// condition as text starting with AND.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlTemplate = "";
            StringBuilder condition = new StringBuilder();
            // Only the exact value A selects the first template; any other returned value takes
            // the else branch.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
            {
                // The inner SELECT sums payments per four-character branch prefix, operator, day
                // (style 121 cut to 10 characters, i.e. yyyy-mm-dd), sell_way, memo, pay way with
                // LEV rewritten to RMB, payment name, rate and the t_rm_gzcustomer pay_flag. It
                // labels each group by its trimmed memo, or else by sell_way. The outer SELECT
                // re-sums by label, so groups from different memos or codes that share a label
                // merge into one row. real_amt negates B and D; rmb_amt multiplies that signed
                // amount by rate (NULL counts as 1) unless b.pay_flag is 1.
                sqlTemplate = @" 
                 SELECT branch_clsno,
                        branch_clsname,
                        branch_no ,
                        branch_name,
                        oper_id ,
                        oper_name ,
                        --oper_date,
                        convert(varchar(10),oper_date,121) oper_date,
                        sell_way ,    
                        pay_name ,
                        SUM(real_amt) AS real_amt ,
                        SUM(rmb_amt) AS rmb_amt ,
                        SUM(sale_amt) AS sale_amt ,
                        SUM(ret_amt) AS ret_amt
                FROM    ( SELECT   
                                    d.branch_clsno,
                                    d.branch_clsname,
                                    LEFT(a.branch_no,4) AS branch_no ,
                                    c.branch_name,
                                    a.oper_id ,
                                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                                    --a.oper_date,
                                    convert(varchar(10),a.oper_date,121) oper_date,
                                    ( CASE RTRIM(LTRIM(a.memo))
                                        WHEN '储值卡充值' THEN '储值卡充值'
                                        WHEN '储值卡批量充值' THEN '储值卡批量充值'
                                        WHEN '储值卡项目充值' THEN '储值卡项目充值'
                                        WHEN '#挂账回款' THEN '挂账回款'
                                        WHEN '充值卡充值' THEN '充值卡充值'
                                        WHEN '充值卡项目充值' THEN '充值卡项目充值'
                                        WHEN '充值卡退卡' THEN '充值卡退卡'
                                        WHEN '订金' THEN '订金'
                                        ELSE ( CASE a.sell_way
                                                 WHEN 'C' THEN '赠送'
                                                 WHEN 'B' THEN '退货'
                                                 WHEN 'D' THEN '找零'
                                                 ELSE '销售'
                                               END )
                                      END ) AS sell_way ,
                                    REPLACE(a.pay_way, 'LEV', 'RMB') AS pay_way ,
                                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') AS pay_name ,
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
                                    left join t_rm_gzcustomer g on g.branch_no = a.branch_no and g.flow_no = a.flow_no 
                                    LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
                                    LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
                                    LEFT JOIN t_bd_branch_area d on c.branch_clsno = d.branch_clsno             
                          {0}
                          GROUP BY                      
                                    d.branch_clsno,
                                    d.branch_clsname,
                                    LEFT(a.branch_no,4) ,
                                    c.branch_name,
                                    a.oper_id ,
                                    --a.oper_date,
                                    convert(varchar(10),a.oper_date,121),
                                    a.sell_way ,
                                    a.memo ,
                                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                                    b.rate
                                    ,g.pay_flag
                        ) S
                GROUP BY branch_clsno,
                         branch_clsname,
                         branch_no ,
                         branch_name,
                         oper_id ,
                         oper_name ,
                         --oper_date,
                         convert(varchar(10),oper_date,121),
                         sell_way ,
                         pay_way ,
                         pay_name ,
                         rate
                                ";
                // This list differs from the else branch only by the final check on g, which needs
                // the t_rm_gzcustomer join found only in this template.
                condition.Append(" AND a.sell_way <> 'C'");//赠送不计算在内
                condition.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");//储值卡支付，冻结资金，购物券支付，不计算在内
                condition.Append(" AND b.pay_flag IN ( '0', '1', '6' )");//去掉积分和现金券和储值卡
                condition.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");//去掉手机代付
                // ISNULL lets rows with no matching t_rm_gzcustomer record pass, since a NULL
                // pay_flag would otherwise fail the <> test.
                condition.Append(" AND  isnull(g.pay_flag,'') <> '1' ");//去掉挂账的
            }
            else
            {
                // Same shape and amount rules as the other template, but without the
                // t_rm_gzcustomer join and its pay_flag grouping, and the 挂账回款 memo is matched
                // without the leading #. Example for either template: a B row of 50 at rate 1
                // gives real_amt -50, rmb_amt -50, sale_amt 0 and ret_amt 50. An A row of 100 with
                // rate 7 and pay_flag 0 gives 100, 700, 700 and 0; with pay_flag 1 the rate is
                // ignored and it gives 100, 100, 100 and 0.
                sqlTemplate = @" 
                 SELECT branch_clsno,
                        branch_clsname,
                        branch_no ,
                        branch_name,
                        oper_id ,
                        oper_name ,
                        --oper_date,
                        convert(varchar(10),oper_date,121) oper_date,
                        sell_way ,    
                        pay_name ,
                        SUM(real_amt) AS real_amt ,
                        SUM(rmb_amt) AS rmb_amt ,
                        SUM(sale_amt) AS sale_amt ,
                        SUM(ret_amt) AS ret_amt
                FROM    ( SELECT d.branch_clsno,
                                    d.branch_clsname,
                                    LEFT(a.branch_no,4) AS branch_no ,
                                    c.branch_name,
                                    a.oper_id ,
                                    dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
                                    --a.oper_date,
                                    convert(varchar(10),oper_date,121) oper_date,
                                    ( CASE RTRIM(LTRIM(a.memo))
                                        WHEN '储值卡充值' THEN '储值卡充值'
                                        WHEN '储值卡批量充值' THEN '储值卡批量充值'
                                        WHEN '储值卡项目充值' THEN '储值卡项目充值'
                                        WHEN '挂账回款' THEN '挂账回款'
                                        WHEN '充值卡充值' THEN '充值卡充值'
                                        WHEN '充值卡项目充值' THEN '充值卡项目充值'
                                        WHEN '充值卡退卡' THEN '充值卡退卡'
                                        WHEN '订金' THEN '订金'
                                        ELSE ( CASE a.sell_way
                                                 WHEN 'C' THEN '赠送'
                                                 WHEN 'B' THEN '退货'
                                                 WHEN 'D' THEN '找零'
                                                 ELSE '销售'
                                               END )
                                      END ) AS sell_way ,
                                    REPLACE(a.pay_way, 'LEV', 'RMB') AS pay_way ,
                                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') AS pay_name ,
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
                                    LEFT JOIN t_bd_payment_info b ON b.pay_way = a.pay_way
                                    LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no,4) 
                                    LEFT JOIN t_bd_branch_area d on c.branch_clsno = d.branch_clsno             
                          {0}
                          GROUP BY  d.branch_clsno,
                                    d.branch_clsname,
                                    LEFT(a.branch_no,4) ,
                                    c.branch_name,
                                    a.oper_id ,
                                    --a.oper_date,
                                    convert(varchar(10),oper_date,121),
                                    a.sell_way ,
                                    a.memo ,
                                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                                    b.rate
                        ) S
                GROUP BY  branch_clsno,
                        branch_clsname,
                        branch_no ,
                        branch_name,
                        oper_id ,
                        oper_name ,
                        --oper_date,
                        convert(varchar(10),oper_date,121),
                        sell_way ,
                        pay_way ,
                        pay_name ,
                        rate
                                ";
                // These match the first four filters of the other branch, so a change to a shared
                // filter has to be made in both places.
                condition.Append(" AND a.sell_way <> 'C'");//赠送不计算在内
                condition.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");//储值卡支付，冻结资金，购物券支付，不计算在内
                condition.Append(" AND b.pay_flag IN ( '0', '1', '6' )");//去掉积分和现金券和储值卡
                condition.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");//去掉手机代付
            }
            // Each optional filter is added only when its key exists and its trimmed text is
            // non-empty. GetParams uses the same test, so the two must change together or the SQL
            // names a parameter that is never supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_date <= @endDate ");
            }
            // branch_no, branch_clsno and oper_id use LIKE because GetParams appends %, which
            // gives prefix matches. branch_no is compared on its first four characters, the same
            // prefix the report groups by.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branches without an area row compare as an empty string, so they drop out once a
                // class filter is set.
                condition.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_id LIKE @oper_id");
            }
            // Two reserved values replace the @pay_way match: other selects pay ways whose payment
            // info has pay_flag 0 and a pay_memo other than the 系统默认 text, and SPY selects the
            // fixed list SUP, SWX, SZF. Any other value is an exact match. The comparison is
            // case-sensitive, so Other is treated as an ordinary pay way code.
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                {
                    condition.Append(" AND a.pay_way in (select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                }
                else if (conditions["pay_way"].ToObject<string>().Trim() == "SPY")
                {
                    condition.Append(" AND a.pay_way in ('SUP','SWX','SZF')");
                }
                else
                {
                    condition.Append(" AND a.pay_way = @pay_way");
                }
            }
            // Added only when zero is present, non-blank and converts to false; a true value
            // leaves CHG rows in the report.
            if (conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim()) && !conditions["zero"].ToObject<bool>())
            {
                condition.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");//不包括零钱包                               
            }

            //权限管理
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets none of these filters. Otherwise an empty grantBranch adds 1=2,
            // so the report returns no rows rather than all rows. grantBranch is spliced into the
            // SQL text, not passed as a parameter, so it must already be in the form each use
            // expects: a single value after = and a list inside IN(...).
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // When IsBranchHeader is true, the filter takes every branch whose
                        // branch_header equals grantBranch, plus grantBranch itself when its
                        // trade_type is 1. Otherwise it takes only the prefix equal to
                        // grantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //授信经销商，管理分店和自己，根据连锁顶级的店铺业务类型授信，如果授信经销商是连锁总店，则同时查询连锁总店和连锁分店数据，其他情况只查询相应店铺数据
                            condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            condition.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && (isAreaLogin != false))  //如果是总部管理员且区域登陆
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        condition.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        condition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");  //同时管理多个连锁店
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    { 
                        condition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");  //去掉连锁分店和连锁总店
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
            }
            // The fixed filters keep condition non-empty, so the WHERE branch is always taken; 1=1
            // lets every predicate keep its leading AND.
            string condition_temp = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            // string.Format fills {0}, so adding any other brace to either template would make
            // Format throw.
            string sql = string.Format(sqlTemplate, condition_temp);
            return sql;
        }

        /// <summary>
        /// Names the four amount aliases of the outer SELECT, so renaming one of them there
        /// requires the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_amt) AS real_amt,SUM(rmb_amt) AS rmb_amt,
                     SUM(sale_amt) AS sale_amt,SUM(ret_amt) AS ret_amt";
        }

        /// <summary>
        /// Refers to the branch_no output column of the outer SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// time is an optional cap for the end of the range. The key and blank tests mirror
        /// GetSqlString exactly.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Blank text is already excluded, so the floor below applies only when the
                // conversion yields no value.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beg = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beg = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", beg));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the requested end is now or later and the caller passed time, then time
                    // becomes the end, whatever time of day was requested.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {//如果结束时间[不管传递的是时间还是日期]大于等于当前时间，就使用结时间
                        end = time.Value;
                    }
                    else
                    {//否则
                        // A value with a non-zero time of day is kept as given. A bare date at
                        // 00:00:00 is stretched by 23 h 59 min 59 s to the last whole second of
                        // that day, so that day's flows up to then satisfy <= @endDate.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {//传递的是时间
                            end = endDate.Value;
                        }
                        else
                        {//传递的是当天的00:00:00，需要把结束时间置为23:59:59
                            var end_t = endDate.Value.AddHours(23);
                            end = end_t.AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                list.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % suffix makes the LIKE a prefix match: an input of 00 matches every
                // four-character branch prefix that starts with 00.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // The trimmed text is added unchanged even for the reserved values other and SPY,
                // where the SQL uses a fixed list instead of @pay_way.
                list.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            return list;
        }
    }

    /// <summary>
    /// Property names match the outer SELECT's column aliases. oper_date is a string because the
    /// query returns the day as 10-character text, and the amounts are nullable because a SUM over
    /// only NULL pay_amount values is NULL.
    /// </summary>
    public class RptCashierBillPosByDayDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string pay_name { get; set; }
        public string sell_way { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? rmb_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_amt { get; set; }
    }
}
