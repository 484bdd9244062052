/*
 * Builds the member auto-upgrade report from t_rm_vipupgrade_record. It joins member, branch and
 * the old and new card-type names. As with the score report, GetSqlString and GetParams must test
 * each condition key the same way so placeholders and parameters match. Operators other than
 * "1001" get member-visibility clauses based on the sale flag, the card-type list and granted
 * branches. There is no restriction on a transaction branch, and no totals row: GetSumSqlString
 * returns null. Rows default to descending card_id.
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
using System.Linq;
using System.Text;
using System.Web;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员自动升级查询
    /// </summary>
    public class RptVipAutoUpgrateQueryAppService : BaseReportAppService<RptVipAutoUpgrateQueryDTO>
    {

        /// <summary>
        /// Created once in the constructor. It supplies the card-type list that GetSqlString checks
        /// before any branch rule.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipAutoUpgrateQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // Codes 1 to 6 get their own labels, and any other code falls back to the
            // accumulated-points label. Style 121 cut to ten characters leaves only the yyyy-mm-dd
            // part of oper_date as text. The INNER JOINs drop records whose member or member
            // branch row is missing.
            var sql = @"
SELECT  a.card_id ,
        dbo.fn_getName_Tel_Show('0',b.vip_name ) as vip_name,
        b.branch_no ,
        c.branch_name ,
        d.[type_name] AS OldTypeName ,
        CASE a.upgrade_type WHEN '1' THEN '按累计积分升级' WHEN '2' THEN '按消费额升级' when '3' then '按剩余积分升级' when '4' then '按剩余金额升级' when '5' then '按单次充值升级' when '6' then '按累计充值升级' else '按累计积分升级' END AS upgradeName ,
        e.[type_name] AS NewTypeName ,
        CONVERT(VARCHAR(10), a.oper_date, 121) AS oper_date
FROM    t_rm_vipupgrade_record a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id                                      
        INNER JOIN t_bd_branch_info c ON b.branch_no = c.branch_no                                         
        LEFT OUTER JOIN t_rm_vip_type d ON a.old_cardtype = d.[type_id]
        LEFT OUTER JOIN t_rm_vip_type e ON a.new_cardtype = e.[type_id]
{0}";
            // Unlike the score report, this query has no fixed clause, so strWhere starts empty.
            StringBuilder strWhere = new StringBuilder();
            
            
            // Each filter is added only when its key exists and its trimmed text is non-empty, the
            // same test GetParams uses.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("upgrade_type") && !string.IsNullOrEmpty(conditions["upgrade_type"].ToObject<string>().Trim()))
            {
                // A prefix match because GetParams appends '%'; an input of "1" matches every code
                // that starts with "1".
                strWhere.Append(" AND a.upgrade_type LIKE @upgrade_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.card_id LIKE @card_id");
            }
            // Operator "1001" skips all visibility clauses.
            if (currentOperId != "1001")
            {
                // spBranch is spliced into the SQL text, both inside IN (...) and as a single
                // value in the branch_header = and branch_no = comparisons.
                var spBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag true, only members whose sale_id equals @sale_id are shown,
                    // and no branch rule applies.
                    strWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    var vipManage = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // An area login at branch "0000" filters by card type, or else by the member's
                    // four-character branch prefix; with neither, 1=2 returns no rows. Branch
                    // "0000" without an area login adds nothing.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipManage))
                        {
                            strWhere.Append(" and b.card_type in (" + vipManage + ") ");
                        }
                        else if (!string.IsNullOrEmpty(spBranch))
                        {
                            strWhere.Append(" AND left(b.branch_no,4) IN(" + spBranch + ")");
                        }
                        else
                            strWhere.Append(" AND 1=2");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipManage))
                        {
                            strWhere.Append(" and b.card_type in (" + vipManage + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Conditions must contain IsVipOnly on this path, because it is read
                            // through the indexer without a ContainsKey check.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // For trade type "1", members of branches headed by spBranch, or
                                // of spBranch itself, are shown. IsVipOnly "0" also admits members
                                // of any isviponly='0' branch.
                                strWhere.Append(" AND ( c.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + spBranch + " or (trade_type = '1' and branch_no =" + spBranch + ") ) )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + spBranch + " or (trade_type = '1' and branch_no =" + spBranch + ") )");
                            }
                        }
                        else
                        {
                           if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                 strWhere.Append(" AND c.isviponly='0'");
                            }
                            else
                            {
                                // With IsVipOnly not "0", the member must belong to an
                                // isviponly='1' branch whose full branch_no is in spBranch.
                                strWhere.Append(" AND c.isviponly='1'");
                                strWhere.Append(" AND b.branch_no IN(" + spBranch + ")");
                            }
                        } 
                    }
                    
                }
            }

            // For operator "1001" with no filters, strWhere is empty and the query runs without a
            // WHERE.
            var whereSql = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : ""; ;
            var sqlText = string.Format(sql, whereSql);
            return sqlText;
        }

        protected override string GetSumSqlString()
        {
            // Null means this report has no totals expression.
            return null;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var pms = new List<SqlParameter>();

            // If the text does not convert to a date value, the lower bound falls back to
            // 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime sBDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    sBDate = beginDate.Value;
                }
                pms.Add(new SqlParameter("@beginDate", sBDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime sDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When endDate is today or later and time is given, the bound is time.
                    // Otherwise a date at midnight becomes 23:59:59 of that day; without a value
                    // the bound falls back to 9999-01-01.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        sDate = time.Value;
                    }
                    else
                    {
                        sDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);//23:59:59
                    }
                }
                pms.Add(new SqlParameter("@endDate", sDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each trailing '%' turns the matching LIKE into a starts-with match.
                pms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("upgrade_type") && !string.IsNullOrEmpty(conditions["upgrade_type"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@upgrade_type", conditions["upgrade_type"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // It holds the JToken text of sale_id, or an empty string when that key is absent
                // or null.
                pms.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return pms;
        }

        protected override string GetDefaultSort()
        {
            // The ordering used when the request gives none.
            return "card_id desc";
        }
    }
}
