/*
 * Builds the SQL, the parameters, the summary expression and the default sort for the VIP
 * cumulative full-gift report. Gift rows from t_rm_vipcumalativefullgift_info are joined to the
 * member, collecting branch, card type, item and operator. get_nums is summed per card, sheet,
 * branch, item, day and operator. GetSqlString and GetParams test each optional key the same way,
 * so every @ placeholder has a matching SqlParameter. Authorization filters by sales person, card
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
    /// 赠送多送记录report
    /// </summary>
    public class RptVipCumalativeFullGiftQueryAppService : BaseReportAppService<RptVipCumalativeFullGiftQueryDTO>
    {
        /// <summary>
        /// Source of the card-type list for area-based VIP management, created once in the
        /// constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipCumalativeFullGiftQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Returns the grouped gift query. Request and authorization filters are gathered in
        /// sbCondition and placed in {0}, before GROUP BY, so they restrict rows before summing.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // item_picture is wrapped in max so it need not be in the GROUP BY. The inner joins
            // drop gift rows that lack a matching member, branch, card type or item; the operator
            // join is outer, so oper_name may be null.
            string sql = @"
SELECT  a.card_id ,
        b.vip_name ,
        d.[type_name] ,
        a.sheet_no ,
        c.branch_no ,
        c.branch_name ,item_picture=max(e.item_picture),
        a.item_no ,
        e.item_name ,
        CONVERT(VARCHAR(10), a.oper_date, 121) AS oper_date ,
        f.oper_name ,
        SUM(a.get_nums) AS get_nums
FROM    t_rm_vipcumalativefullgift_info a
        INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
        INNER JOIN t_bd_branch_info c ON a.get_branchno = c.branch_no
        INNER JOIN t_rm_vip_type d ON b.card_type = d.[type_id] 
        INNER JOIN t_bd_item_info e ON a.item_no = e.item_no
        LEFT OUTER JOIN t_sys_operator f ON a.oper_id = f.oper_id
{0}
GROUP BY a.card_id ,
        b.vip_name ,
        d.[type_name] ,
        a.sheet_no ,
        c.branch_no ,
        c.branch_name ,
        a.item_no ,
        e.item_name ,
        CONVERT(VARCHAR(10), a.oper_date, 121) ,
        f.oper_name";
            var sbCondition = new StringBuilder();
            // Each key counts only when present and non-blank after trimming, the same test
            // GetParams uses before adding @beginDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // Filters on the member's current card type through d.type_id; the % suffix from
                // GetParams makes it a prefix match.
                sbCondition.Append(" AND d.type_id LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This branch filter applies to the branch where the gift was collected,
                // a.get_branchno, not to the member's branch.
                sbCondition.Append(" AND a.get_branchno LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND a.sheet_no LIKE @sheet_no");
            }
            //授权机构左匹配前4位，兼容区域登录
            string strGrantBranchType = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            string strCardTypes;
            // Operator 1001 skips every authorization filter; strGrantBranchType is computed
            // beforehand but used only inside this block.
            if (currentOperId != "1001")
            {
                // With sale_flag true, rows are limited to members whose sale_id equals the
                // request value. The card-type and branch choices in the else branch are skipped,
                // though the later block can still add a branch restriction.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbCondition.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result is spliced into IN (...) as raw list text and takes
                    // priority over the branch-based filters.
                    strCardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch 0000 with area login, card types come first. Otherwise the
                    // member's home branch is matched on its first four characters against the
                    // granted list; without a granted list, 1=2 returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(strCardTypes))
                            sbCondition.Append(" and b.card_type in (" + strCardTypes + ") ");
                        else if (!string.IsNullOrEmpty(strGrantBranchType))
                        {
                            sbCondition.Append(" AND left(b.branch_no,4) IN(" + strGrantBranchType + ")");
                        }
                        else
                        {
                            sbCondition.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // For other branches, card types come first; without them, the trade type
                        // and IsVipOnly decide the filter on the member's branch b.branch_no.
                        if (!string.IsNullOrEmpty(strCardTypes))
                            sbCondition.Append(" and b.card_type in (" + strCardTypes + ") ");
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is read without ContainsKey, so the request must carry it
                            // on this path; the value 0 also admits any branch whose isviponly is
                            // '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbCondition.Append(" AND ( c.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                   + strGrantBranchType + " or (trade_type = '1' and branch_no =" + strGrantBranchType +
                                   ") ) )");
                            }
                            else
                            {
                                sbCondition.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                   + strGrantBranchType +
                                   " or (trade_type = '1' and branch_no =" + strGrantBranchType +
                                   ") )");
                            }
                        }
                        else
                        {
                            // For a trade type other than 1, IsVipOnly 0 keeps gifts from branches
                            // that are not VIP-only. Otherwise it keeps VIP-only branches for
                            // members whose branch is in the granted list.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sbCondition.Append(" AND c.isviponly='0'");
                            }
                            else
                            {
                                sbCondition.Append(" AND c.isviponly='1'");
                                sbCondition.Append(" AND b.branch_no IN(" + strGrantBranchType + ")");
                            }

                        }
                    }
                }
                // Adds a restriction on the collecting branch for branch 0000 with area login or
                // for any other branch. It is skipped when vip_otherbranch_qty is not 0 and
                // IsVipOnly is not 1.
                if ((currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false)) && (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0"
                    || conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                {
                    if (!string.IsNullOrEmpty(strGrantBranchType))
                    {
                        // A branch header also admits branches whose header is the granted value,
                        // or that value itself with trade_type 1. Other branches match the first
                        // four characters of get_branchno against the list directly.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbCondition.Append(" AND left(a.get_branchno,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                + strGrantBranchType + " or (trade_type = '1' and branch_no =" + strGrantBranchType + ") )");
                        }
                        else
                        {
                            sbCondition.Append(" AND left(a.get_branchno,4) IN(" + strGrantBranchType + ")");
                        }
                    }
                    else sbCondition.Append(" AND 1=2");
                }
            }
            // No fragments means no WHERE at all; otherwise 1=1 gives each AND fragment something
            // to follow.
            string strCondition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string strSql = string.Format(sql, strCondition);
            return strSql;
        }

        /// <summary>
        /// Summary expression over the get_nums column of the grouped result, totalling the gift
        /// quantities.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Format("SUM(get_nums) AS get_nums");
        }

        /// <summary>
        /// Adds one SqlParameter per placeholder; time is an optional cutoff used when the end date
        /// is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ret = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The year-1900 floor is kept only if the token converts to no value.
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
                    // End dates before today widen to 23:59:59 of that day. Today or later become
                    // time when it is supplied; otherwise the same 23:59:59 rule applies.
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
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // The trimmed value plus % gives a prefix match: sheet_no 10 becomes 10% and matches
            // 1005.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Always added when sale_flag is true, with an empty string if sale_id is missing
                // or null.
                ret.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return ret;
        }

        /// <summary>
        /// Orders by card, then by descending sheet_no within a card, then by item.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,sheet_no desc,item_no asc";
        }

    }

    /// <summary>
    /// 赠送多送记录show
    /// </summary>
    public class RptVipCumalativeFullGiftQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string type_name { get; set; }
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// Summed quantity for the group; nullable because SUM over a group can yield null.
        /// </summary>
        public decimal? get_nums { get; set; }
        /// <summary>
        /// Day of the gift as a yyyy-mm-dd string, which is also one of the grouping keys in the
        /// query.
        /// </summary>
        public string oper_date { get; set; }
        public string oper_name { get; set; }
    }
}
