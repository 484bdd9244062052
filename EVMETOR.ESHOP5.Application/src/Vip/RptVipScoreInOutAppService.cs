/*
 * Builds the SQL and its parameters for a per-branch summary of member points and member sales,
 * with one row per four-character branch code. GetSqlString fills four placeholders of a fixed
 * query with filter fragments: {0} holds date limits on the points ledger, {1} date limits on the
 * sales flow, {2} card and card-branch limits repeated inside every subquery, and {3} limits on
 * the listed branches. GetParams must supply a value for each @name that GetSqlString emits, so
 * both methods test the condition keys in the same way. GetSumSqlString and GetDefaultSort give
 * the totals columns and the default order for the same result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    ///  积分收支汇总表
    /// </summary>
    public class RptVipScoreInOutAppService : BaseReportAppService<RptVipScoreInOutDTO>
    {
        /// <summary>
        /// Source of the card-type list used when member management by area is active; it is set in
        /// the constructor and read only in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipScoreInOutAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Subqueries b1 to b4 each sum acc_num for one oper_des value and group by
            // LEFT(branch_no, 4), so points from a code such as "010101" roll up to "0101".
            // Subquery c nets sales, counting sell_way 'B' as negative. The outer WHERE keeps only
            // four-character branch codes. accJFCE = b1 + b4 − b2 − b3, so 500 earned + 20 awarded
            // − 100 redeemed − 50 paid gives 370. Any literal brace added to this text must be
            // doubled, or string.Format throws.
            string sql = @"
SELECT  a.branch_no ,
        a.branch_name ,
        CASE a.trade_type
          WHEN '0' THEN '总部'
		  WHEN '1' THEN '加盟商总部'
          WHEN '2' THEN '配送中心'
          WHEN '3' THEN '自营店'
          WHEN '8' THEN '加盟店'
          ELSE ''
        END AS tradeTypeName ,
        ISNULL(c.sale_money, 0) AS accHYXFJE ,
        ISNULL(b1.acc_num, 0) AS accHYJF ,
        ISNULL(b2.acc_num, 0) AS accJFDH ,
        ISNULL(b3.acc_num, 0) AS accJFFK ,
        ISNULL(b4.acc_num, 0) AS accJFJL ,
        ( ISNULL(b1.acc_num, 0) + ISNULL(b4.acc_num, 0) - ISNULL(b2.acc_num, 0)
          - ISNULL(b3.acc_num, 0) ) AS accJFCE
FROM    t_bd_branch_info a
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    a.oper_des ,
                                    ISNULL(SUM(a.acc_num), 0) AS acc_num
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id 
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.oper_des in ('会员消费积分') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4) ,
                                    a.oper_des
                        ) b1 ON a.branch_no = b1.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    a.oper_des ,
                                    ISNULL(SUM(a.acc_num), 0) AS acc_num
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1)  AND a.oper_des in ('兑换礼品减积分') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4) ,
                                    a.oper_des
                        ) b2 ON a.branch_no = b2.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    a.oper_des ,
                                    ISNULL(SUM(a.acc_num), 0) AS acc_num
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id 
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.oper_des in ('积分付款') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4) ,
                                    a.oper_des
                        ) b3 ON a.branch_no = b3.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    a.oper_des ,
                                    ISNULL(SUM(a.acc_num), 0) AS acc_num
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.oper_des in ('积分奖励') {0} {2}
                          GROUP BY  LEFT(a.branch_no, 4) ,
                                    a.oper_des
                        ) b4 ON a.branch_no = b4.branch_no
        LEFT OUTER JOIN ( SELECT    LEFT(a.branch_no, 4) AS branch_no ,
                                    ISNULL(SUM(CASE a.sell_way
                                                 WHEN 'B' THEN -a.sale_money
                                                 ELSE a.sale_money
                                               END), 0) AS sale_money
                          FROM      t_rm_saleflow a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id 
									inner join t_bd_branch_info bd on bd.branch_no = b.branch_no 
	                      where (1=1) AND a.sell_way in ('A','B') {1} {2}
                          GROUP BY  LEFT(a.branch_no, 4)
                        ) c ON a.branch_no = c.branch_no
                        where (1=1) AND LEN(a.branch_no)=4 AND a.trade_type in ('1','3','8','0','2') {3}";
            // Each builder starts empty, so a filter that is not set leaves its placeholder blank
            // and that part of the query runs unfiltered.
            StringBuilder filter1 = new StringBuilder();//t_rm_vip_acclist
            StringBuilder filter2 = new StringBuilder();//t_rm_saleflow
            StringBuilder filter3 = new StringBuilder();//vip
            StringBuilder filter4 = new StringBuilder();//branch
            // A key that is present but blank or whitespace adds no filter. GetParams uses the
            // same test, so the SQL and the parameter list stay in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The ledger column is ope_date and the sales column is oper_date; both compare
                // against the same @beginDate.
                filter1.Append(" AND a.ope_date >= @beginDate ");
                filter2.Append(" AND a.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // @endDate is inclusive. For a past day, GetParams moves it to 23:59:59 so the
                // whole day is counted.
                filter1.Append(" AND a.ope_date <= @endDate ");
                filter2.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // GetParams adds "%" to the value, so card_type is a prefix match: "01" matches
                // both "01" and "015".
                filter3.Append(" AND b.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Applies only to the outer branch list, as a prefix match: "01" keeps every
                // four-character branch that starts with "01".
                filter4.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                // trade_type is also a prefix match, through the "%" that GetParams adds.
                filter4.Append(" AND a.trade_type LIKE @trade_type");
            }
            //权限控制
            if (currentOperId != "1001")
            {
                // The whole permission block runs only for operators other than "1001"; that
                // operator gets none of these filters. grantBranch is fetched once and reused
                // below, both as an IN list and as a single value after "=".
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // When sale_flag is true, the only card limit is the card's sale_id, and the area
                // and card-type rules are skipped. The branch rules after this if/else still
                // apply.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    filter3.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result becomes the card_type IN list and takes the place of the
                    // branch-based card limits.
                    string vipSettingGrant = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // This arm needs both "0000" and area login. Branch "0000" without area login
                    // falls through both arms and gets no card limit here.
                    if (currentBranchNo == "0000" && isAreaLogin != false)//总部
                    {
                        if (!string.IsNullOrEmpty(vipSettingGrant))
                        {
                            filter3.Append(" and b.card_type in (" + vipSettingGrant + ") ");//1.1与1.2版区域发卡权限脱离，固有规则不变
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                            {
                                filter3.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                            }
                            else
                            {
                                // With no granted branches, 1=2 empties every subquery. The branch
                                // rows can still appear, with every amount shown as 0 through
                                // ISNULL.
                                filter3.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipSettingGrant))
                        {
                            filter3.Append(" and b.card_type in (" + vipSettingGrant + ") ");//1.1与1.2版区域发卡权限脱离，固有规则不变
                        }
                        else
                        {
                            // Trade type "1" widens the card limit to each branch whose
                            // branch_header equals grantBranch, plus the type-"1" branch with that
                            // code itself.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly is read with the indexer and not checked with
                                // ContainsKey. The caller must send it whenever this path runs, or
                                // a KeyNotFoundException is thrown.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // With "0", cards issued at any branch whose isviponly is '0'
                                    // are also let through.
                                    filter3.Append(" AND ( bd.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    filter3.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    filter3.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // Here b.branch_no is compared in full, not by its first four
                                    // characters, so grantBranch must list complete card branch
                                    // codes.
                                    filter3.Append(" AND bd.isviponly='1'");
                                    filter3.Append(" AND b.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }

                //根据门店和会员卡的关系过滤数据
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Runs for every login except "0000" without area login. The setting defaults
                    // to "0", and because || short-circuits, IsVipOnly is read only when the
                    // setting is not "0". When the test is true, the branch list itself is
                    // narrowed, on top of any card limit.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Applies the same header subtree to the outer branch list, so
                                // other branches drop out of the result instead of showing zeros.
                                filter4.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                filter4.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, no branch rows remain at all.
                            filter4.Append(" AND 1=2");
                        }
                    }
                }


                //利用总部组织权限控制SQL语句
                if (currentBranchNo == "0000" && isAreaLogin != false)//总部
                {
                    // This part does not depend on vip_otherbranch_qty, so the organisation limit
                    // holds even when the rule above was skipped. It is ANDed with any branch
                    // limit already added.
                    filter4.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                }
                else if (currentBranchTradeType == "1")
                {
                    // Unlike the subtree rules above, this one uses currentBranchNo, not
                    // grantBranch, as the header code.
                    filter4.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBranchNo + " or (trade_type = '1' and branch_no =" + currentBranchNo + ") )");
                }
                else if (currentBranchNo != "0000")
                {
                    filter4.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                }
            }

            // The order of arguments fixes where each fragment lands: filter1 goes to {0}, filter2
            // to {1}, filter3 to {2} and filter4 to {3}. An empty builder leaves its placeholder
            // blank.
            string resultSql = string.Format(sql, filter1, filter2, filter3, filter4);

            return resultSql;
        }

        /// <summary>
        /// Sum columns over the aliases of the main query, one for each numeric DTO property.
        /// Renaming an alias in the SQL needs the same change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(accHYXFJE) AS accHYXFJE,SUM(accHYJF) AS accHYJF,
                     SUM(accJFJL) AS accJFJL,SUM(accJFDH) AS accJFDH,
                     SUM(accJFFK) AS accJFFK,SUM(accJFCE) AS accJFCE";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> resultList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtSearchBegin = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the conversion gives null.
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtSearchBegin.HasValue)
                {
                    dtBegin = dtSearchBegin.Value;
                }
                resultList.Add(new SqlParameter("@beginDate", dtBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtSearchEnd = conditions["endDate"].ToObject<DateTime?>();
                // Used only when the conversion gives null.
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtSearchEnd.HasValue)
                {
                    // If the end day is today and time is given, @endDate is time itself, so
                    // anything later today is left out. An end of yesterday gives yesterday
                    // 23:59:59. Without time, today also gets 23:59:59.
                    if (DateTime.Compare(dtSearchEnd.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtEnd = time.Value;
                    }
                    else
                    {
                        // Moves midnight of the chosen day to 23:59:59 of that day, so the
                        // inclusive <= covers the day.
                        dtEnd = dtSearchEnd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                resultList.Add(new SqlParameter("@endDate", dtEnd));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The "%" makes LIKE a prefix match; the SQL side does not add one.
                resultList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // Added whenever sale_flag is true, even for operator "1001", whose SQL has no
            // @sale_id. A missing key or null value becomes an empty string, which matches only
            // cards whose sale_id is empty.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                resultList.Add(new SqlParameter("@sale_id", saleId ?? string.Empty));
            }
            return resultList;
        }

        /// <summary>
        /// The default order is the branch code column of the main query.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

    }

    /// <summary>
    /// 积分收支汇总表DTO
    /// </summary>
    public class RptVipScoreInOutDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 门店类型
        /// </summary>
        public string tradeTypeName { get; set; }
        /// <summary>
        /// 会员消费金额
        /// </summary>
        public decimal? accHYXFJE { get; set; }
        /// <summary>
        /// 会员消费积分
        /// </summary>
        public decimal? accHYJF { get; set; }
        /// <summary>
        /// 积分奖励
        /// </summary>
        public decimal? accJFJL { get; set; }
        /// <summary>
        /// 兑换礼品减积分
        /// </summary>
        public decimal? accJFDH { get; set; }
        /// <summary>
        /// 积分付款减积分
        /// </summary>
        public decimal? accJFFK { get; set; }
        /// <summary>
        /// 积分差额
        /// </summary>
        public decimal? accJFCE { get; set; }
    }

}
