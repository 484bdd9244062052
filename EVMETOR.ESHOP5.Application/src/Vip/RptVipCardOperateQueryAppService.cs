/*
 * Builds the SQL, the parameters and the default sort for the VIP card operation report. The
 * report lists rows from t_rm_vip_operlist with card type, member name, branch name and
 * replacement card number. GetSqlString and GetParams are separate overrides, so each optional
 * filter is tested in both under the same key, and every @ placeholder must have a matching
 * SqlParameter. Request filters apply to every caller. Authorization filters by sales person, card
 * types, granted branches and the VIP-only flag apply to every operator except 1001.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员操作记录report
    /// </summary>
    public class RptVipCardOperateQueryAppService : BaseReportAppService<RptVipCardOperateQueryDTO>
    {
        /// <summary>
        /// Supplies the card-type list that restricts rows when VIP management by area applies; it
        /// is created once per service instance in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipCardOperateQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the report query with its WHERE clause; the request conditions and the
        /// current-operator arguments decide which filters are appended.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} is replaced by the WHERE text. The scalar subquery turns a.new_cardno, which is
            // matched against card_id, into that card's card_no. ope_date is cut to yyyy-mm-dd
            // because style 121 is truncated to ten characters.
            string sql = @"
SELECT  a.card_id ,
        a.card_no ,
        c.[type_name] ,
        a.oper_des ,
        (select card_no FROM t_rm_vip_info WHERE card_id=a.new_cardno) AS new_cardno ,
        CONVERT(VARCHAR(10), a.ope_date, 121) AS oper_date ,
        dbo.fn_getName_Tel_Show('0',b.vip_name ) as vip_name,d.branch_name
FROM    t_rm_vip_operlist a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
        LEFT OUTER JOIN t_rm_vip_type c ON a.card_type = c.[type_id]
        LEFT OUTER JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
{0}";
            // Every fragment begins with AND so that it can follow the WHERE 1=1 prefix added at
            // the end.
            var sbCondition = new StringBuilder();
            // A key counts only when it is present and non-blank after trimming; GetParams uses
            // the same test, so the @beginDate placeholder always gets a parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // LIKE plus the trailing % added in GetParams makes this a prefix match: card_id
                // 8801 matches 880123.
                sbCondition.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.oper_type LIKE @oper_type");
            }
            string strGrantBranchType, strCardTypes;
            // Operator 1001 skips every authorization filter below and sees all rows that match
            // the request filters.
            if (currentOperId != "1001")
            {
                //授权机构左匹配前4位，兼容区域登录
                strGrantBranchType = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // With sale_flag true, rows are limited to members whose sale_id equals the
                // request's sale_id, and the card-type and branch choices in the else branch are
                // skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbCondition.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is spliced straight into IN (...), so it must already be
                    // SQL list text.
                    strCardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch 0000 with area login, card types take priority. Without them,
                    // granted branches are matched on the first four characters of the branch;
                    // with neither, no rows are returned.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(strCardTypes))
                            sbCondition.Append(" and b.card_type in (" + strCardTypes + ") ");
                        else if (!string.IsNullOrEmpty(strGrantBranchType))
                            sbCondition.Append(" AND left(d.branch_no,4) IN(" + strGrantBranchType + ")");
                        else
                        {
                            // 1=2 is always false, so an area login with neither card types nor
                            // granted branches gets an empty report.
                            sbCondition.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For any other branch, card types again take priority; only without them
                        // do the trade type and IsVipOnly choose a branch filter.
                        if (!string.IsNullOrEmpty(strCardTypes))
                            sbCondition.Append(" and b.card_type in (" + strCardTypes + ") ");
                        else if (currentBranchTradeType == "1")
                        {
                            // conditions["IsVipOnly"] is read without a ContainsKey test, so the
                            // key must be present whenever this path runs.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // IsVipOnly 0 keeps rows from branches flagged isviponly='0'. It
                                // also keeps rows whose branch prefix lies under the granted
                                // branch as header, or is that branch with trade_type 1.
                                sbCondition.Append(
                                    " AND ( d.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                    + strGrantBranchType + " or (trade_type = '1' and branch_no =" + strGrantBranchType +
                                    ") ) )");
                            }
                            else
                            {
                                sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                   + strGrantBranchType +
                                                   " or (trade_type = '1' and branch_no =" + strGrantBranchType +
                                                   ") )");
                            }
                        }
                        else
                        {
                            // For a trade type other than 1, IsVipOnly 0 keeps only branches that
                            // are not VIP-only. Otherwise it keeps VIP-only branches in the
                            // granted list, matched on the full branch number.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbCondition.Append(" AND d.isviponly='0'");
                            }
                            else
                            {
                                sbCondition.Append(" AND d.isviponly='1'");
                                sbCondition.Append(" AND a.branch_no IN(" + strGrantBranchType + ")");
                            }
                        }
                    }
                }
                // A second branch restriction is added for branch 0000 with area login or for any
                // other branch. It is skipped when setting vip_otherbranch_qty is not 0 and
                // IsVipOnly is not 1, and it also applies when sale_flag is set.
                if ((currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false)) && (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0"
                    || conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                {
                    if (!string.IsNullOrEmpty(strGrantBranchType))
                    {
                        if (currentBranchTradeType == "1")
                        {
                            sbCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                               + strGrantBranchType + " or (trade_type = '1' and branch_no =" +
                                               strGrantBranchType + ") )");
                        }
                        else
                        {
                            sbCondition.Append(" AND left(a.branch_no,4) IN(" + strGrantBranchType + ")");
                        }
                    }
                    else sbCondition.Append(" AND 1=2");
                }
            }
            // With no fragments the query has no WHERE; otherwise 1=1 lets each fragment start
            // with AND, giving e.g. " WHERE 1=1  AND a.card_no LIKE @card_no".
            string strCondition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string strSql = string.Format(sql, strCondition);
            return strSql;
        }

        /// <summary>
        /// Returns null, so this report supplies no summary expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// Builds the SqlParameters that match the placeholders from GetSqlString; time is an
        /// optional cutoff used for end dates from today on.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ret = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Falls back to the year-1900 floor only when the token converts to no value.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    begin = beginDate.Value;
                }
                ret.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by time when time is given.
                    // Otherwise the end date is widened to 23:59:59 of that day so the whole day
                    // is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % pairs with LIKE in the SQL: branch_no 01 becomes 01% and matches
                // 0102.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_type") && !string.IsNullOrEmpty(conditions["oper_type"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@oper_type", conditions["oper_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Added whenever sale_flag is true; sale_id falls back to an empty string when the
                // key is missing or null.
                ret.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }

            return ret;
        }

        /// <summary>
        /// oper_date is the yyyy-mm-dd string alias, so descending string order also puts the
        /// newest day first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }
    }

    /// <summary>
    /// 会员操作记录show
    /// </summary>
    public class RptVipCardOperateQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string type_name { get; set; }
        public string oper_des { get; set; }
        /// <summary>
        /// Card number of the card referenced by the operation's new_cardno column, or null when
        /// none matches.
        /// </summary>
        public string new_cardno { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// Day of the operation as a yyyy-mm-dd string, not a DateTime.
        /// </summary>
        public string oper_date { get; set; }
        public string branch_name { get; set; }
    }
}
