/*
 * Builds the cashier payment summary report by totalling t_rm_payflow rows per four-character
 * branch, operator, sale kind and payment name. GetSqlString picks one of two SQL templates from
 * the TradeVersions setting and fills its {0} slot with a WHERE clause. That clause comes from the
 * conditions and the caller's branch rights. GetParams supplies the @ values under the same key
 * checks, so every referenced parameter exists; a change to one guard needs the same change in the
 * other. GetSumSqlString must pick the totals list that matches the chosen template.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCashierBillCasherAppService : BaseReportAppService<RptCashierBillCasherDTO>
    {
        /// <summary>
        /// Read by both GetSqlString and GetSumSqlString; each reads TradeVersions on its own.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Works in three steps: choose the template, collect " AND ..." fragments in strWhere,
        /// then splice them into {0}. Condition values reach the SQL as @ parameters, while the
        /// granted branch string is concatenated into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Compared with "A" exactly, so any other result, null included, selects the second
            // template.
            var strTradeVersion = sysSetSrv.GetSystemValByVarId("TradeVersions", null);
            string strSql = "";
            StringBuilder strWhere = new StringBuilder();
            // Both templates share the amount rules. real_amt is pay_amount with sell_way B and D
            // negated. rmb_amt is that signed amount times ISNULL(rate,1), except that pay_flag
            // '1' skips the rate. sale_amt keeps only A (plus) and D (minus). ret_amt keeps only
            // B, positive and times the rate. Example: a B row of 10 at rate 6.5 with pay_flag '0'
            // gives real_amt -10, rmb_amt -65, sale_amt 0 and ret_amt 65.
            if (strTradeVersion == "A")
            {
                // The inner query groups by branch prefix, operator, sell_way, memo, payment way
                // and rate. The outer query then merges inner rows whose memo or sell_way map to
                // the same label. The outer GROUP BY also keeps pay_way and rate without selecting
                // them, so two payment ways that share one display name stay on separate rows.
                strSql = @" 
                 SELECT branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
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
                    ,g.pay_flag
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
        sell_way ,
        pay_way ,
        pay_name ,
        rate
        
                ";
                // These fixed filters mean strWhere is never empty here. The pay_flag IN test also
                // drops payflow rows with no payment_info match, because b.pay_flag is then NULL.
                // The memo test needs its IS NULL arm, since NULL <> 'ORD_PAY' is not true.
                strWhere.Append(" AND a.sell_way <> 'C'");
                strWhere.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");
                strWhere.Append(" AND b.pay_flag IN ( '0', '1', '6' )");
                strWhere.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");
                // The LEFT JOIN leaves g.pay_flag NULL for flows with no t_rm_gzcustomer row.
                // ISNULL keeps those rows, so only matched flows with pay_flag '1' are removed.
                // Only this template joins g, so only it carries this filter.
                strWhere.Append(" AND  isnull(g.pay_flag,'') <> '1' ");//实际现金为座位挂账
            }
            else
            {
                // This template has no t_rm_gzcustomer join and adds pref_amt. The inner GROUP BY
                // includes flow_no and flow_id so the correlated subquery can use them. The
                // subquery returns the flow's t_rm_saleflow discount total, with B lines negated,
                // only on the row whose flow_id is 1. On other rows it yields NULL, so a flow paid
                // in several rows has its discount counted once.
                strSql = @" 
                 SELECT  branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
        sell_way ,    
        pay_name ,
        SUM(real_amt) AS real_amt ,
        SUM(pref_amt) AS pref_amt ,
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
                    pref_amt=(select sum(case rs.sell_way when 'B' then -rs.pref_amt else rs.pref_amt end) from t_rm_saleflow rs with(nolock) where rs.flow_no = a.flow_no and a.flow_id = 1),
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
          GROUP BY  
                    d.branch_clsno,
                    d.branch_clsname,
                    LEFT(a.branch_no,4) ,
                    c.branch_name,
                    a.oper_id ,
                    a.sell_way ,
                    a.memo ,
                    REPLACE(a.pay_way, 'LEV', 'RMB') ,
                    REPLACE(b.pay_name, '零钱包存款', '人民币现金') ,
                    b.rate,
                    a.flow_no,
                    a.flow_id 
        ) S
GROUP BY branch_clsno,
        branch_clsname,
        branch_no ,
        branch_name,
        oper_id ,
        oper_name ,
        sell_way ,
        pay_way ,
        pay_name ,
        rate
                ";
                    strWhere.Append(" AND a.sell_way <> 'C'");
                    strWhere.Append(" AND a.pay_way NOT IN('RPA','DJF','GIF')");
                    strWhere.Append(" AND b.pay_flag IN ( '0', '1', '6' )");
                    strWhere.Append(" AND ( a.memo <> 'ORD_PAY' OR a.memo IS NULL )");
            }
            
            //时间范围过滤
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Every condition is applied only when its key exists and its trimmed text is
                // non-empty. Both date bounds are inclusive.
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            //机构过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, which makes this a prefix match on the four-character
                // prefix. Example: "01" matches 0101 and 0123.
                strWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // When this filter applies, branches with no area row compare '' against a
                // non-empty prefix and are excluded.
                strWhere.Append(" AND ISNULL(d.branch_clsno,'') LIKE @branch_clsno");
            }

            //制单人过滤
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_id LIKE @oper_id");
            }
            //付款方式过滤
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // Two keywords need no parameter. "other" selects payment types whose pay_flag is
                // 0 and whose pay_memo is not the system-default label. "SPY" expands to three
                // fixed codes. Any other value must equal a.pay_way exactly, with no prefix match.
                if (conditions["pay_way"].ToObject<string>().Trim() == "other")
                {
                    strWhere.Append(" AND a.pay_way in (select pay_way from t_bd_payment_info where pay_flag=0 and pay_memo<>'系统默认')");
                }
                else if (conditions["pay_way"].ToObject<string>().Trim() == "SPY")
                {
                    strWhere.Append(" AND a.pay_way in ('SUP','SWX','SZF')");
                }
                else
                {
                    strWhere.Append(" AND a.pay_way = @pay_way");
                }
            }
            // Change rows (CHG) are dropped only when zero is present, non-empty and converts to
            // false. The IS NULL arm keeps rows that have no pay_way.
            if ( conditions.ContainsKey("zero") && !string.IsNullOrEmpty(conditions["zero"].ToObject<string>().Trim()) && conditions["zero"].ToObject<bool>() == false)
            {
                strWhere.Append(" AND (a.pay_way <> 'CHG' OR a.pay_way IS NULL)");
            }
            //收支标志
            string strPayType;
            if (conditions.ContainsKey("paytype") && !string.IsNullOrEmpty(conditions["paytype"].ToObject<string>().Trim()))
            {
                //全部(空)、收入(save)、支出(pay)
                strPayType = conditions["paytype"].ToObject<string>().Trim();
                // ISNULL makes a NULL memo count as "not a top-up", so "pay" keeps such rows and
                // "save" drops them. Any other paytype adds no filter.
                if (strPayType == "pay")
                {
                    //支出:不是储值卡充值
                    strWhere.Append(" AND ISNULL(a.memo,'') <> '储值卡充值'");
                }
                else if (strPayType == "save")
                {
                    strWhere.Append(" AND ISNULL(a.memo,'') = '储值卡充值'");
                }
            }
            //收银权限过滤
            string granBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips branch rights. For everyone else, an empty granted string
            // appends 1=2, which returns no rows instead of all of them. granBranchNo is inserted
            // unquoted, so it must already be valid for an equality or an IN list.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(granBranchNo))
                    {
                        // A header sees branches whose branch_header equals the granted value,
                        // plus the granted branch itself when its trade_type is '1'. Any other
                        // branch matches only its own prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + granBranchNo + " or (trade_type = '1' and branch_no ="+ granBranchNo +") )");
                        }
                        else
                        {
                            strWhere.Append(" AND left(a.branch_no,4)=" + granBranchNo);
                        }
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Only branch "0000" reaches here. For an area login the granted value serves
                    // as an IN list, and trade_type '1' branches are removed even if granted.
                    if (!String.IsNullOrEmpty(granBranchNo))
                    {
                        strWhere.Append(" AND left(a.branch_no,4) IN(" + granBranchNo + ")");
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(granBranchNo))
                    {
                        // Here the granted value only decides whether this clause is added. The
                        // clause drops branches whose header is not '0000' or whose trade_type is
                        // '1'.
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            // Fragments start with " AND", so "WHERE 1=1" gives them a head. string.Format fills
            // {0}, so any literal brace added to a template must be written as {{ or }} or Format
            // throws.
            var where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            //格式化sql
            string sql = string.Format(strSql, where);
            return sql;
        }

        /// <summary>
        /// Column list for the totals row. It must name only outer-query columns. Version A has no
        /// pref_amt column, so pref_amt is left out of the list for that SQL.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Must select the same version as GetSqlString, or the list names columns that query
            // lacks.
            if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
            {
                return "SUM(real_amt) AS real_amt,SUM(rmb_amt) AS rmb_amt,\r\n" +
                     "                     SUM(sale_amt) AS sale_amt,SUM(ret_amt) AS ret_amt";
            }
            return "SUM(real_amt) AS real_amt,SUM(pref_amt) AS pref_amt,SUM(rmb_amt) AS rmb_amt,\r\n" +
                     "                     SUM(sale_amt) AS sale_amt,SUM(ret_amt) AS ret_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// time is a caller-supplied cutoff. It replaces an end date that is at or after the
        /// current moment.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the bound falls back to a fixed early date and
                // filters nothing.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                listParams.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date at or after now uses time when one is given. Otherwise a value with
                // a time of day is used unchanged, and a bare midnight date becomes 23:59:59 of
                // that day. A future end date with no time is kept as is, and a null token gives a
                // far-future bound.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //如果结束日期不早于当前时间,就取传入的时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endTime = endDate.Value;
                        }
                        else
                        {
                            endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                listParams.Add(new SqlParameter("@endDate", endTime));
            }

            //机构过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % suffix makes the SQL LIKE a prefix match; branch_clsno and oper_id are
                // handled the same way.
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //机构分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //制单人过滤
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //付款方式过滤
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()) && conditions["pay_way"].ToObject<string>().Trim() != "other")
            {
                listParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            return listParams;
        }

    }

    /// <summary>
    /// Property names equal the outer query's column aliases. Version A's query returns no pref_amt
    /// column.
    /// </summary>
    public class RptCashierBillCasherDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_id { get; set; }

        public string oper_name { get; set; }

        public string sell_way { get; set; }

        public string pay_name { get; set; }

        public decimal? real_amt { get; set; }
        public decimal? pref_amt { get; set; }

        public decimal? rmb_amt { get; set; }
        public decimal? sale_amt { get; set; }

        public decimal? ret_amt { get; set; }
    }
}
