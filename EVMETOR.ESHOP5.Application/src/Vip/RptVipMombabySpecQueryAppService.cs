/*
 * Lists mother-and-baby profiles of members with card_status 0, joined to their member, branch and
 * card type. Each row shows baby details, the baby's age in months and the member's acc_num minus
 * dec_num. Filters cover baby name and code prefixes, sex, a birthday range compared against this
 * year's anniversary, branch prefix, and the shared operator privilege rules. GetParams tests the
 * same condition keys as GetSqlString, so each @name has a parameter. Rows sort by birthday, then
 * card id and name.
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
    public class RptVipMombabySpecQueryAppService : BaseReportAppService<RptVipMombabySpecQueryDTO>
    {
        /// <summary>
        /// Card-type privilege lookup; a non-empty result is put straight into an IN list.
        /// </summary>
        private readonly IVipSettingService _sysVipSet;
        public RptVipMombabySpecQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Inner joins drop profiles lacking a member, branch or type row. Any baby_sex other than
        /// 'F', null included, shows as 男. baby_age counts month boundaries crossed, so a baby born
        /// on a month's last day is 1 on the next day. now_acc treats null counts as 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"SELECT 
                        i.card_id AS card_id,
                        i.card_no AS card_no,
                        t.type_name AS card_type,
                        b.branch_name AS branch_name,
                        dbo.fn_getName_Tel_Show('0',i.vip_name) AS vip_name,
                        dbo.fn_getName_Tel_Show('1',i.mobile) as mobile,
                        s.baby_name AS baby_name,
                        s.baby_zjm AS baby_zjm,
                        CASE WHEN s.baby_sex = 'F' THEN '女' ELSE '男' END AS baby_sex,
                        s.baby_birthday AS baby_birthday,
                        DATEDIFF(month,baby_birthday,GETDATE()) AS baby_age,
                        s.diaper_brand AS diaper_brand,
                        s.first_milk AS first_milk,
                        s.second_milk AS second_milk,
                        s.third_milk AS third_milk,
                        s.pre_birthdate AS pre_birthdate,
                        isnull(i.acc_num,0) - isnull(i.dec_num,0) AS now_acc
                        FROM t_rm_vip_info_spec_mombaby s 
                        inner JOIN t_rm_vip_info i ON s.card_id = i.card_id
                        inner JOIN t_bd_branch_info b ON b.branch_no = i.branch_no
                        inner JOIN t_rm_vip_type t ON t.type_id = i.card_type
                    {0}  ");
            StringBuilder wheresql = new StringBuilder();
            // Always added, so only members with card_status 0 are listed and the WHERE is never
            // empty.
            wheresql.Append(" and i.card_status=0");
            if (conditions.ContainsKey("baby_name") && !string.IsNullOrEmpty(conditions["baby_name"].ToObject<string>().Trim()))
            {
                wheresql.Append(" and s.baby_name LIKE @baby_name");
            }
            if (conditions.ContainsKey("baby_ZJM") && !string.IsNullOrEmpty(conditions["baby_ZJM"].ToObject<string>().Trim()))
            {
                wheresql.Append(" AND  s.baby_zjm LIKE @baby_ZJM");
            }
            if (conditions.ContainsKey("baby_sex") && !string.IsNullOrEmpty(conditions["baby_sex"].ToObject<string>().Trim()))
            {
                string jsex_type = conditions["baby_sex"].ToObject<string>();
                // The value "A" adds no sex filter. GetParams makes the same check, so no
                // @baby_sex is sent.
                if (jsex_type != "A")
                {
                    wheresql.Append(" AND s.baby_sex=@baby_sex");
                }
            }
            if (conditions.ContainsKey("beginDate")
               && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // DATEDIFF(YEAR, GETDATE(), baby_birthday) is minus the number of calendar years,
                // and DATEADD moves the birthday forward by that many, giving this year's
                // anniversary. Example: a birthday on a date in March two years ago becomes the
                // same March date this year. This clause keeps anniversaries on or after
                // @beginDate, by day.
                wheresql.Append(" AND DATEDIFF(DAY,@beginDate,DATEADD(YEAR,-DATEDIFF(YEAR,GETDATE(),baby_birthday),baby_birthday))>=0 ");
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Keeps anniversaries on or before @endDate. A range that wraps past year end
                // matches nothing, because begin must not be later than end.
                wheresql.Append(" AND DATEDIFF(DAY,@endDate,DATEADD(YEAR,-DATEDIFF(YEAR,GETDATE(),baby_birthday),baby_birthday))<=0");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the member's branch; GetParams appends '%'.
                wheresql.Append(" AND i.branch_no like @branch_no");
            }
            // Operator "1001" skips all privilege conditions.
            if (currentOperId != "1001")
            {
                string branchNoInPrivilege = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // sale_flag replaces the branch and card-type rules with the member's sale_id.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    wheresql.Append(" and( i.sale_id = @sale_id ) ");
                }
                else
                {
                    string vipCardTypeOfPrivilege = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Area login on branch "0000": card types first, then granted branches,
                    // otherwise "1=2" returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(vipCardTypeOfPrivilege))
                        {
                            wheresql.Append(" and i.card_type in (" + vipCardTypeOfPrivilege + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchNoInPrivilege))
                        {
                            wheresql.Append(" AND left(b.branch_no,4) IN(" + branchNoInPrivilege + ")");
                        }
                        else
                        {
                            wheresql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(vipCardTypeOfPrivilege))
                        {
                            wheresql.Append(" and i.card_type in (" + vipCardTypeOfPrivilege + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Expects an IsVipOnly condition; the indexer throws if the key is
                            // absent.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // "0": branches with isviponly '0', plus members whose branch's
                                // first four characters match a branch under this header.
                                wheresql.Append(" AND ( b.isviponly='0' or left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") ) )");
                            }
                            else
                            {
                                wheresql.Append(" AND left(i.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoInPrivilege + " or (trade_type = '1' and branch_no =" + branchNoInPrivilege + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                wheresql.Append(" AND b.isviponly='0'");
                            }
                            else
                            {
                                // Otherwise only isviponly '1' branches that are also in the
                                // granted list.
                                wheresql.Append(" AND b.isviponly='1'");
                                wheresql.Append(" AND i.branch_no IN(" + branchNoInPrivilege + ")");
                            }
                        }
                    }
                }
            }
            // "where 1=1" lets each fragment start with AND; wheresql is never empty because of
            // the card_status clause.
            string whereStr = wheresql.Length > 0 ? string.Format("where 1=1 {0}", wheresql.ToString()) : "";
            string dataSql = string.Format(sql.ToString(), whereStr);
            return dataSql.ToString();
        }
        /// <summary>
        /// No totals row for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "baby_birthday asc,card_id asc,vip_name asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the text converts to null.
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
                    // Passed unchanged, with no end-of-day adjustment; the day-level DATEDIFF
                    // ignores any time part.
                    queryEndDate = endDate.Value;
                }
                parameters.Add(new SqlParameter("@endDate", queryEndDate));
            }
            if (conditions.ContainsKey("baby_name")
                && !string.IsNullOrEmpty(conditions["baby_name"].ToObject<string>().Trim()))
            {
                // Prefix match on the baby name; baby_ZJM below works the same way.
                parameters.Add(new SqlParameter("@baby_name", conditions["baby_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("baby_ZJM")
                && !string.IsNullOrEmpty(conditions["baby_ZJM"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@baby_ZJM", conditions["baby_ZJM"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("baby_sex") && !string.IsNullOrEmpty(conditions["baby_sex"].ToObject<string>().Trim()))
            {
                string jsex_type = conditions["baby_sex"].ToObject<string>();
                // Must match the "A" check in GetSqlString, or @baby_sex would be missing or
                // unused.
                if (jsex_type != "A")
                {
                    parameters.Add(new SqlParameter("@baby_sex", conditions["baby_sex"].ToObject<string>().Trim()));

                }
            }
            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // The sale_id condition's text, or an empty string when it is absent.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            return parameters;
        }
    }

}
