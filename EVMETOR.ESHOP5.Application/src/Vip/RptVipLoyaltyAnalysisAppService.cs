/*
 * Builds the SQL for a member loyalty report that puts members into buckets by how far back their
 * oper_date lies (under one year, one to five whole years, or more than five) and sums each
 * bucket's purchase count, sales amount and gross profit. GetSqlString fills two filter sets: one
 * inside the per-card sales subquery (transaction type, date range, branch prefix) and one on the
 * outer member rows (branch prefix, card-type or branch privilege, sale_id). GetParams tests the
 * same condition keys in the same way, so every @name in the script gets a matching parameter.
 * Query then adds each bucket's profit rate and its share of the total sales amount.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员日常忠诚度统计表 报表类
    /// </summary>
    public class RptVipLoyaltyAnalysisAppService : BaseReportAppService<RptVipLoyaltyAnalysisDTO>
    {
        /// <summary>
        /// Card-type privilege lookup, created in the constructor; GetSqlString puts its result
        /// straight into an IN list.
        /// </summary>
        private readonly IVipSettingService _sysVipSet;

        /// <summary>
        /// 会员忠诚度分析 默认构造函数
        /// </summary>
        public RptVipLoyaltyAnalysisAppService()
        {
            _sysVipSet = new VipSettingService();

        }
        /// <summary>
        /// Example of the bucket CASE: a member whose oper_date is 18 months before today is not
        /// after today minus one year, but is after today minus two years, so it lands in '1年会员'.
        /// Members with no matching sales still appear through the LEFT JOIN and add 0 to the sums.
        /// The inner query groups by card and voucher, so sale_count counts vouchers per card. Rows
        /// with db_no '+' are negated in both the amount and the cost part of the profit.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //总数据脚本 {0}:统计部分脚本 {1}:vipd 中 where条件
            string sql = @"
SELECT  vip_temptype ,
        COUNT(d.card_id) AS vip_qty ,
        SUM(ISNULL(temptb.sale_count, 0)) AS sale_count ,
        SUM(ISNULL(temptb.sale_amt, 0)) AS sale_amt ,
        SUM(ISNULL(temptb.sale_profit, 0)) AS sale_profit
FROM    ( SELECT    ( CASE WHEN CONVERT(VARCHAR(10), oper_date, 21) > DATEADD(year, -1,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN ' 新会员'
                           WHEN CONVERT(VARCHAR(10), oper_date, 21) > DATEADD(year, -2, CONVERT(VARCHAR(10), GETDATE(), 21))
                                AND CONVERT(VARCHAR(10), oper_date, 21) <= DATEADD(year, -1,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN '1年会员'
                           WHEN CONVERT(VARCHAR(10), oper_date, 21) > DATEADD(year,-3, CONVERT(VARCHAR(10), GETDATE(), 21))
                                AND CONVERT(VARCHAR(10), oper_date, 21) <= DATEADD(year,-2,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN '2年会员'
                           WHEN CONVERT(VARCHAR(10), oper_date, 21) > DATEADD(year,-4,CONVERT(VARCHAR(10), GETDATE(), 21))
                                AND CONVERT(VARCHAR(10), oper_date, 21) <= DATEADD(year,-3,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN '3年会员'
                           WHEN CONVERT(VARCHAR(10), oper_date, 21) > DATEADD(year,-5,CONVERT(VARCHAR(10), GETDATE(), 21))
                                AND CONVERT(VARCHAR(10), oper_date, 21) <= DATEADD(year,-4,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN '4年会员'
                           WHEN CONVERT(VARCHAR(10), oper_date, 21) > DATEADD(year,-6,CONVERT(VARCHAR(10), GETDATE(), 21))
                                AND CONVERT(VARCHAR(10), oper_date, 21) <= DATEADD(year,-5,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN '5年会员'
                           WHEN CONVERT(VARCHAR(10), oper_date, 21) <= DATEADD(year,-6,CONVERT(VARCHAR(10), GETDATE(), 21))
                           THEN '5年以上'
                      END ) AS vip_temptype ,
                    card_id ,
                    branch_no ,
                    card_type,
                    consum_count,
					sale_id 
          FROM      t_rm_vip_info
        ) d
        LEFT JOIN t_bd_branch_info e ON d.branch_no = e.branch_no 
        LEFT JOIN ( SELECT  card_id ,
                            COUNT(1) AS sale_count ,
                            SUM(sale_amt) AS sale_amt ,
                            SUM(sale_profit) AS sale_profit
                    FROM    ( SELECT    c.card_id ,
                                        a.voucher_no ,
                                        SUM(CASE WHEN a.db_no = '+'
                                                 THEN -a.sheet_amt
                                                 ELSE a.sheet_amt
                                            END) AS sale_amt ,
                                        SUM(CASE WHEN a.db_no = '+'
                                                 THEN -a.sheet_amt
                                                 ELSE a.sheet_amt
                                            END)
                                        - SUM(( CASE WHEN a.db_no = '+'
                                                     THEN -a.real_qty
                                                     ELSE a.real_qty
                                                END ) * a.cost_price) AS sale_profit
                              FROM      t_im_flow a
                                        LEFT JOIN ( SELECT DISTINCT
                                                            flow_no ,
                                                            ISNULL(card_id, '') AS card_id
                                                    FROM    t_rm_payflow
                                                    WHERE   ISNULL(card_id, '') <> ''
                                                  ) AS b ON b.flow_no = a.voucher_no
                                        INNER JOIN t_rm_vip_info c ON b.card_id = c.card_id
                              {0}
                              GROUP BY  c.card_id ,
                                        a.voucher_no
                            ) tb
                    GROUP BY card_id
                  ) temptb ON d.card_id = temptb.card_id
{1}
GROUP BY vip_temptype";
            // sbWhere becomes placeholder {0} and filters the sales subquery (flow a, member c).
            // sbDWhere becomes {1} and filters the outer member rows d and branch e.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbDWhere = new StringBuilder();
            // Always added, so only flows with trans_no 'PT' are counted and the subquery WHERE is
            // never empty.
            sbWhere.Append(" AND a.trans_no IN ( 'PT' )");
            if (conditions.ContainsKey("beginDate")
              && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Paired with @beginDate in GetParams, which adds it under the same condition.
                sbWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate")
               && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // @endDate may be the server time or the end of the chosen day; see GetParams.
                sbWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no")
          && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch prefix limits both the counted sales and the listed members.
                // GetParams appends '%', so "01" matches every branch starting with "01".
                sbWhere.Append(" AND c.branch_no LIKE @branch_no");
                sbDWhere.Append(" AND d.branch_no LIKE @branch_no");
            }
            //计算是否有权限查看属地数据和管理店数据
            string branchNoInPrivilege = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // A non-empty result switches the privilege filter to card types and takes precedence
            // over branch privilege in both blocks below.
            string cardTypeNoInPrivilege = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // When the setting "vip_otherbranch_qty" is "1" (the default is "0"), the first
            // privilege block is skipped.
            string isSeeOtherBranchVIP = base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0");
            // First privilege block. It runs unless the setting allows other branches' members or
            // the operator is "1001". Branch "0000" on a non-area login adds nothing here.
            if (isSeeOtherBranchVIP != "1" && currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(cardTypeNoInPrivilege))
                {
                    sbDWhere.Append(" and d.card_type in (" + cardTypeNoInPrivilege + ") ");
                }
                else if (!(currentBranchNo == "0000" && isAreaLogin == false))
                {
                    if (!string.IsNullOrEmpty(branchNoInPrivilege))
                    {
                        // For a branch header, members match when the first four characters of
                        // their branch are a branch under that header, or the trade_type '1'
                        // branch with the privilege value.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbDWhere.Append(" AND left(e.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") )");
                        }
                        else
                        {
                            sbDWhere.Append(" AND left(e.branch_no,4) IN(" + branchNoInPrivilege + ")");
                        }
                    }
                    else
                    {
                        // With no granted branches, the outer WHERE is always false, so every
                        // bucket is dropped and the report is empty.
                        sbDWhere.Append(" AND 1=2");
                    }
                }
            }
            // Second block, independent of the first. Both can append clauses, and all clauses are
            // ANDed, so a member must pass every one.
            if (currentOperId != "1001")
            {
                // sale_flag replaces the rest of this block with a match on the member's sale_id.
                // GetParams sends an empty string when sale_id is absent.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbDWhere.Append(" and( d.sale_id = @sale_id ) ");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(cardTypeNoInPrivilege))
                    {
                        sbDWhere.Append(" and d.card_type in (" + cardTypeNoInPrivilege + ") ");
                    }
                    else if (!string.IsNullOrEmpty(branchNoInPrivilege))
                    {
                        sbDWhere.Append(" AND left(e.branch_no,4) IN(" + branchNoInPrivilege + ")");
                    }
                    else
                    {
                        sbDWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(cardTypeNoInPrivilege))
                    {
                        sbDWhere.Append(" and d.card_type in (" + cardTypeNoInPrivilege + ") ");
                    }
                    else if (currentBranchTradeType == "1")
                    {
                        // This path expects an IsVipOnly condition; the dictionary indexer throws
                        // if the key is absent.
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            // "0": members of branches with isviponly '0', plus members of
                            // branches belonging to this header.
                            sbDWhere.Append(" AND ( e.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") ) )");
                        }
                        else
                        {
                            sbDWhere.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") )");
                        }
                    }
                    else
                    {
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            sbDWhere.Append(" AND e.isviponly='0'");
                        }
                        else
                        {
                            // Otherwise only members of branches with isviponly '1' whose branch
                            // is also in the granted list.
                            sbDWhere.Append(" AND e.isviponly='1'");
                            sbDWhere.Append(" AND d.branch_no IN(" + branchNoInPrivilege + ")");
                        }
                    }
                }
            }
            
            
            // "WHERE 1=1" lets every fragment start with AND. sbWhere is never empty, so whereSql
            // always has a WHERE.
            string whereSql = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string dWhereSql = sbDWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbDWhere.ToString()) : "";
            // string.Format fills {0} and {1}, so the script must contain no other braces.
            string dataSql = string.Format(sql, whereSql, dWhereSql);
            return dataSql.ToString();
        }

        protected override string GetSumSqlString()
        {
            // Expressions for the totals row; profit_rate is 0 when the summed amount is 0, which
            // avoids dividing by zero.
            return @"SUM(vip_qty) AS vip_qty,SUM(sale_count) AS sale_count,SUM(sale_amt) AS sale_amt,SUM(sale_profit) AS sale_profit,
                    (CASE SUM(sale_amt) WHEN 0 THEN 0 ELSE SUM(sale_profit)/SUM(sale_amt) END) AS profit_rate";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the text is non-empty but converts to null.
                DateTime queryBeginDate = new DateTime(1900, 01, 01);
                if (beginDate != null)
                {
                    queryBeginDate = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", queryBeginDate));
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime queryEndDate = new DateTime(9999, 01, 01);
                if (endDate != null)
                {
                    //如果结束日期上当前日期，取服务器的实际时间，防止前台更改时间查询问题
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                        queryEndDate = time.Value;
                    else //否则取当天23:59:59时间
                        queryEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@endDate", queryEndDate));
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE a prefix match.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true, because both privilege paths in GetSqlString
                // use @sale_id for that flag.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return parameters;
        }

        /// <summary>
        /// Sorts by the bucket label text.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "vip_temptype asc";
        }

        /// <summary>
        /// Fills in the two rates after base.Query returns the rows. Example: buckets with sale_amt
        /// 300 and 100 give a total of 400 and amt_rate 0.75 and 0.25; a bucket with sale_profit 60
        /// on 300 gets profit_rate 0.2. A zero or null amount, or a zero total, gives 0.
        /// </summary>
        public override List<RptVipLoyaltyAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
          Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var result = base.Query(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // Summed over the rows base.Query returned; Sum over decimal? skips nulls.
            var topSaleAmt = result.Sum(p => p.sale_amt);
            foreach (var p in result)
            {
                p.profit_rate = p.sale_amt == null || p.sale_amt == 0 ? 0 : p.sale_profit / p.sale_amt;
                p.amt_rate = topSaleAmt == 0 || topSaleAmt == null ? 0 : p.sale_amt / topSaleAmt;
            }
            return result;
        }
    }
}
