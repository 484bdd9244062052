/*
 * Builds the score-to-stored-value report from member account flows. GetSqlString produces the
 * SELECT over t_rm_vip_acclist, joined to member and branch info, and fills its {0} slot with a
 * WHERE clause built from the request conditions. GetParams reads the same conditions to create
 * the SqlParameters behind each @name placeholder. The two methods test each key the same way, so
 * a filter added to one must be added to the other. Operators other than "1001" also get
 * visibility clauses built from GetGrantBranch and the VIP setting service. GetSumSqlString and
 * GetDefaultSort give the base class the totals expression and the default ordering.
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
    /// 积分转储值查询
    /// </summary>
    public class RptScoreSaveAppService : BaseReportAppService<RptScoreSaveDTO>
    {

        /// <summary>
        /// Created once in the constructor. GetSqlString uses it to get the card-type list for
        /// area-based VIP management, which is checked before any branch-based member rule.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptScoreSaveAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // acc_num takes its sign from db_flag. consum_amt sums db_flag * consum_amt over the
            // t_rm_vip_savelist rows that share this flow's flow_no, card_id and branch_no, and is
            // 0 when there are none. The two LEFT JOINs keep the flow even when its member or
            // branch row is missing.
            var sql = @"
  SELECT a.flow_id ,
        a.card_id ,dbo.fn_getName_Tel_Show('0',d.vip_name) as card_name,
        a.card_no ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        ISNULL(a.flow_no, '') AS flow_no ,
        ( CASE a.oper_des
            WHEN '会员消费积分' THEN ISNULL(a.sale_amount, 0)
            ELSE 0
          END ) AS sub_amt ,
        a.oper_type ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        a.ope_date ,
        acc_num = a.db_flag * ISNULL(a.acc_num, 0) ,
        a.oper_des ,
        a.memo ,
        ISNULL(( SELECT SUM(db_flag * consum_amt)
                 FROM   t_rm_vip_savelist
                 WHERE  t_rm_vip_savelist.flow_no = a.flow_no
                        AND t_rm_vip_savelist.card_id = a.card_id
                        AND t_rm_vip_savelist.branch_no = a.branch_no
               ), 0) AS consum_amt
 FROM   t_rm_vip_acclist a
        LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
		LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
{0}";
            StringBuilder strWhere = new StringBuilder();

            // This clause is always appended, so strWhere is never empty and the query always
            // carries a WHERE.
            strWhere.Append(" AND ( a.oper_type = '6' AND a.oper_des='积分转储值')");
            // Each optional filter is added only when its key exists and its trimmed text is
            // non-empty. GetParams applies the same test, so the placeholder and its parameter
            // appear together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // A prefix match: GetParams appends '%', so an input of "0012" matches every
                // card_id that starts with "0012".
                strWhere.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  d.card_status like @card_status");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                // An exact comparison; GetParams adds no wildcard for referrer_no.
                strWhere.Append(" AND d.referrer_id = @referrer_no");
            }
            // Operator "1001" skips every permission clause below and sees all rows that pass the
            // filters.
            if (currentOperId != "1001")
            {
                // spBranch is spliced straight into the SQL text. It appears inside IN (...) lists
                // and also as the single value in the branch_header = and branch_no = comparisons.
                var spBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // Limits rows to members whose sale_id equals @sale_id and skips the
                    // member-visibility rules. The transaction-branch block further down still
                    // applies.
                    strWhere.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is a card-type list pasted into IN (...) and takes
                    // precedence over the branch rules in both login cases.
                    var vipManage = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // An area login at branch "0000" filters by card type, or else by the first
                    // four characters of the member's branch. With neither available, the 1=2
                    // clause returns no rows. Branch "0000" without an area login matches neither
                    // test and adds no member clause.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipManage))
                        {
                            strWhere.Append(" and d.card_type in (" + vipManage + ") ");
                        }
                        else if (!string.IsNullOrEmpty(spBranch))
                        {
                            strWhere.Append(" AND left(d.branch_no,4) IN(" + spBranch + ")");
                        }
                        else
                            strWhere.Append(" AND 1=2");
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipManage))
                        {
                            strWhere.Append(" and d.card_type in (" + vipManage + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Conditions must contain IsVipOnly on this path; the indexer is read
                            // without a ContainsKey check.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // For trade type "1", the member's branch must be one whose
                                // branch_header is spBranch, or spBranch itself when it is trade
                                // type "1". IsVipOnly "0" also admits members of any branch
                                // flagged isviponly='0'.
                                strWhere.Append(" AND ( b.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + spBranch + " or (trade_type = '1' and branch_no =" + spBranch + ") ) )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + spBranch + " or (trade_type = '1' and branch_no =" + spBranch + ") )");
                            }
                        }
                        else
                        {
                           // Other trade types: IsVipOnly "0" shows members of every branch with
                           // isviponly='0'.
                           if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                 strWhere.Append(" AND b.isviponly='0'");
                            }
                            else
                            {
                                // Otherwise the member must belong to an isviponly='1' branch and
                                // to a granted branch, compared on the full branch_no. An empty
                                // grant gives no rows.
                                strWhere.Append(" AND b.isviponly='1'");
                                if (!string.IsNullOrEmpty(spBranch))
                                    strWhere.Append(" AND d.branch_no IN(" + spBranch + ")");
                                else
                                    strWhere.Append(" AND 1=2");
                            }
                        } 
                    }
                }
                // True for every case except branch "0000" without an area login. This block
                // limits the branch where the flow happened (a.branch_no), not the member's own
                // branch.
                if ((currentBranchNo != "0000") || ((currentBranchNo == "0000" && isAreaLogin != false)))
                {
                    // The setting is read with "0" as its default. When it is "0", or IsVipOnly is
                    // "1", flows are limited to granted branches. Otherwise flows at other
                    // branches stay visible.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(spBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + spBranch + " or (trade_type = '1' and branch_no =" + spBranch + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + spBranch + ")");
                            }
                            
                        }
                        else
                            strWhere.Append(" AND 1=2");
                    }
                }
            }
            
            // Because of the fixed oper_type clause, the result is always " WHERE 1=1 AND (
            // a.oper_type = '6' ...)" followed by any further clauses.
            var whereSql = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : ""; ;
            var sqlText = string.Format(sql, whereSql);
            return sqlText;
        }

        protected override string GetSumSqlString()
        {
            // Totals over the acc_num and consum_amt aliases of the select list.
            return @"SUM(consum_amt) AS consum_amt,SUM(acc_num) AS acc_num";
        }

        /// <summary>
        /// time is used only for the upper date bound, when endDate is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var pms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not convert to a date value, the bound falls back to
                // 1900-01-01, so no lower limit applies in practice.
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
                // If the text does not convert to a date value, the upper bound falls back to
                // 9999-01-01.
                DateTime sDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When endDate is on or after today and time is given, the bound becomes time.
                    // Otherwise a date at midnight becomes 23:59:59 of that same day, so the whole
                    // day is included.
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
                // The trailing '%' makes each LIKE in GetSqlString a starts-with match.
                pms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + '%'));
            }
             if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                pms.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Sent whenever sale_flag is true. It holds the JToken text of sale_id, or an
                // empty string when that key is absent or null.
                pms.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return pms;
        }

        protected override string GetDefaultSort()
        {
            // The ordering used when the request gives none.
            return "card_id asc,card_no asc";
        }
    }
}
