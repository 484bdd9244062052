/*
 * Builds a per-member sales contribution report: every member card, grouped by card type, with its
 * summed sales amount and gross profit from flow records paid with that card. GetSqlString fills
 * two WHERE slots in one query: {0} filters the sales subquery and {1} filters the outer member
 * list. It also adds permission limits based on the operator, branch, area login and a system
 * setting. GetParams supplies the matching @ parameters, so both methods must test the same
 * condition keys in the same way. GetSumSqlString and GetDefaultSort give the totals expression
 * and the ordering.
 */
using System;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipContributionRateAppService : BaseReportAppService<RptVipContributionRateDTO>
    {
        /// <summary>
        /// Supplies a card-type restriction list for the current login. When that list is
        /// non-empty, the permission filters below use card types instead of branches.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipContributionRateAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the finished SQL text, in which user-entered filter values appear only as @
        /// names that GetParams fills. Grant branch and card-type lists from the services are
        /// placed directly into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Starts from t_rm_vip_type, left-joins members and their branch, then left-joins
            // per-card sales, so a member with no matching sales still appears with 0 from ISNULL.
            // The sales subquery links each flow's voucher_no to a card through the distinct
            // non-blank card_id rows of t_rm_payflow. Rows with db_no '+' are negated, and profit
            // is the signed amount minus signed real_qty times cost_price. Example: sheet_amt 300
            // plus a '+' row of 100 gives sale_amt 200; with signed costs of 120, sale_profit is
            // 80. profit_rate and amt_rate are the constant 0.0 here.
            string countSql = @"SELECT  [type_name] ,
                                    d.card_id ,
                                    d.card_no,
                                    dbo.fn_getName_Tel_Show('0',d.vip_name) as vip_name,
                                    dbo.fn_getName_Tel_Show('1',d.mobile) as mobile,
                                    ISNULL(temptb.sale_amt, 0) AS sale_amt ,
                                    ISNULL(temptb.sale_profit, 0) AS sale_profit,
                                    0.0 AS profit_rate,
                                    0.0 AS amt_rate
                            FROM    dbo.t_rm_vip_type
                                    LEFT JOIN t_rm_vip_info d ON t_rm_vip_type.[type_id] = d.card_type
                                    LEFT JOIN t_bd_branch_info e ON d.branch_no = e.branch_no
                                    LEFT JOIN ( SELECT  c.card_id ,
                                                        SUM(CASE WHEN a.db_no = '+' THEN -a.sheet_amt
                                                                 ELSE a.sheet_amt
                                                            END) AS sale_amt ,
                                                        SUM(CASE WHEN a.db_no = '+' THEN -a.sheet_amt
                                                                 ELSE a.sheet_amt
                                                            END)
                                                        - SUM(( CASE WHEN a.db_no = '+' THEN -a.real_qty
                                                                     ELSE a.real_qty
                                                                END ) * a.cost_price) AS sale_profit
                                                FROM    t_im_flow a
                                                        LEFT JOIN ( SELECT DISTINCT
                                                                            flow_no ,
                                                                            ISNULL(card_id, '') AS card_id
                                                                    FROM    t_rm_payflow
                                                                    WHERE   ISNULL(card_id, '') <> ''
                                                                  ) AS b ON b.flow_no = a.voucher_no
                                                        INNER JOIN t_rm_vip_info c ON b.card_id = c.card_id
                                                {0}
                                                GROUP BY c.card_id
                                              ) temptb ON d.card_id = temptb.card_id
                                             {1} ";
            // condition feeds {0}, the sales rows with aliases a and c; condition1 feeds {1}, the
            // outer member rows with aliases d and e.
            StringBuilder condition = new StringBuilder();
            StringBuilder condition1 = new StringBuilder();
            // This entry is always present, so wherestr is never empty and only flow rows with
            // trans_no 'PT' are counted.
            condition.Append(" AND a.trans_no IN ( 'PT' )");
            #region 根据传入条件组成筛选条件
            // Date limits apply only to the sales subquery, so a member outside the range is still
            // listed, with zero sales.
            if (conditions.ContainsKey("beginDate") &&
                  !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Member filters go into both clauses: the subquery sums only matching cards and
                // the outer query lists only matching members. The same @ name is referenced twice
                // but is supplied by a single parameter.
                condition.Append(" AND c.branch_no LIKE @branch_no");
                condition1.Append(" AND d.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") &&
                !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_id LIKE @card_id");
                condition1.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") &&
                !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_no LIKE @card_no");
                condition1.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("vip_name") &&
               !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.vip_name LIKE @vip_name");
                condition1.Append(" AND d.vip_name LIKE @vip_name");
            }
            if (conditions.ContainsKey("mobile") &&
                !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.mobile LIKE @mobile");
                condition1.Append(" AND d.mobile LIKE @mobile");
            }
            #endregion
            // Both lists are computed on every call, including for operator 1001, but only the
            // non-1001 paths below use them.
            string grantSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            string cardTypeSql = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            //跨店消费按商业看
            if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") != "1" && currentOperId != "1001")
            {
                // The sales restriction applies only when vip_otherbranch_qty is not '1' (a
                // missing value counts as '0') and the operator is not 1001. A non-empty card-type
                // list takes priority; otherwise the sales branch is checked.
                if (!string.IsNullOrEmpty(cardTypeSql))
                {
                    condition.Append(" and c.card_type in (" + cardTypeSql + ") ");
                }
                else
                {
                    // This check is skipped only for branch 0000 without area login, which then
                    // sees sales from all branches. left(a.branch_no,4) compares the first four
                    // characters of the sales branch with the granted codes.
                    if (currentBranchNo != "0000" ||
                     (currentBranchNo == "0000" && isAreaLogin != false))
                    {
                        if (!string.IsNullOrEmpty(grantSql))
                        {
                            // For a branch header, the grant value goes inside a subquery. That
                            // subquery expands to every branch whose branch_header equals the
                            // value, plus a trade_type '1' branch with that number.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                            }
                            else
                            {
                                condition.Append(" AND left(a.branch_no,4) IN(" + grantSql + ")");
                            }
                        }
                        else
                        {
                            // An empty grant list yields a condition that is never true, so the
                            // report returns no sales instead of unrestricted ones.
                            condition.Append(" AND 1=2");
                        }
                    }
                }
            }
            // Member-list restrictions, skipped for operator 1001. sale_flag takes precedence over
            // every other rule and relies on GetParams adding @sale_id under the same test.
            if (currentOperId != "1001")
            {
                //如果销售人员是登录人员 只查询当前登录销售人员下的会员数据
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // @sale_id comes from the sale_id key, or is an empty string when that key is
                    // missing or null. In that case only members with an empty sale_id match.
                    condition1.Append(" and( d.sale_id = @sale_id ) ");
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //总部用户登录（即区域0000）
                    if (!string.IsNullOrEmpty(cardTypeSql))
                    {
                        condition1.Append(" and d.card_type in (" + cardTypeSql + ") ");
                    }
                    else if (!string.IsNullOrEmpty(grantSql))
                    {
                        // This test uses e.branch_no, the member's issuing branch joined from
                        // t_bd_branch_info, not the sales branch.
                        condition1.Append(" AND left(e.branch_no,4) IN(" + grantSql + ")");
                    }
                    else
                    {
                        condition1.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // For a non-head-office branch, the card-type list comes first. After that the
                    // rules depend on the login branch's trade type and the IsVipOnly condition.
                    // IsVipOnly must be present in the dictionary on these paths because it is
                    // indexed without a ContainsKey check.
                    if (!string.IsNullOrEmpty(cardTypeSql))
                    {
                        condition1.Append(" and d.card_type in (" + cardTypeSql + ") ");
                    }
                    else if (currentBranchTradeType == "1")
                    {
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            // IsVipOnly '0' also admits members whose issuing branch has isviponly
                            // '0', in addition to branches under the grant's header.
                            condition1.Append(" AND ( e.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") ) )");
                        }
                        else
                        {
                            condition1.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                        }
                    }
                    else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                    {
                        // Only members whose issuing branch has isviponly '0' are kept; the grant
                        // list is not consulted here.
                        condition1.Append(" AND e.isviponly='0'");
                    }
                    else
                    {
                        // For any IsVipOnly other than '0', members must belong to isviponly '1'
                        // branches whose full branch_no is in the grant list.
                        condition1.Append(" AND e.isviponly='1'");
                        condition1.Append(" AND d.branch_no IN(" + grantSql + ")");
                    }
                }


            }
            string wherestr = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            // The outer clause always excludes blank or null card_id, whether or not condition1
            // has entries. Card types with no members, whose left-joined card_id is null,
            // therefore drop out here.
            string wherestr1 = condition1.Length > 0 ? string.Format(" WHERE 1=1  AND d.card_id <> '' AND d.card_id IS NOT NULL {0}", condition1.ToString()) : " WHERE 1=1  AND d.card_id <> '' AND d.card_id IS NOT NULL ";
            // {0} goes inside the sales subquery and {1} ends the outer query.
            string sqlstr = string.Format(countSql, wherestr, wherestr1);
            return sqlstr;
        }
        protected override string GetSumSqlString()
        {
            // For the totals row, profit_rate is total profit divided by total sales, or 0 when
            // sales sum to 0. For example, 80 profit on 200 sales gives 0.4.
            return @"SUM(sale_amt) AS sale_amt,SUM(sale_profit) AS sale_profit,
                    (CASE SUM(sale_amt) WHEN 0 THEN 0 ELSE SUM(sale_profit)/SUM(sale_amt) END) AS profit_rate";
        }
        /// <summary>
        /// Mirrors the key tests in GetSqlString, so every @ name that appears in the text has a
        /// value here. A date that converts to null falls back to a sentinel bound, and an end date
        /// of today or later uses the supplied time.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> paras = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beTime = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginTime.HasValue) { beTime = beginTime.Value; }
                paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beTime));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime eTime = new DateTime(9999, 01, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // A past end date becomes 23:59:59 of that day, while today's end date with a
                    // supplied time stops at that time.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        eTime = time.Value;
                    }
                    else
                    {
                        eTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", eTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no is a prefix pattern, so '01' matches every branch whose number starts
                // with 01.
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // This parameter is added under the same sale_flag test that adds the d.sale_id
                // comparison in GetSqlString.
                paras.Add(new System.Data.SqlClient.SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }
            return paras;
        }
        protected override string GetDefaultSort()
        {
            // Rows are grouped by card type, then ordered by card_id ascending.
            return "type_name,card_id asc";
        }
    }
    /// <summary>
    /// Each row of the report maps onto these properties by the query's column aliases; the amounts
    /// are nullable decimals.
    /// </summary>
    public class RptVipContributionRateDTO : BaseReportDTO
    {
        #region 属性定义
        public string type_name { get; set; }
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sale_profit { get; set; }
        public decimal? profit_rate { get; set; }
        public decimal? amt_rate { get; set; }
        #endregion
    }
}
