/*
 * Supplies the SQL, sum expression, default sort and parameters for a report of gift-bag flows,
 * typed over RptVipCertBagSaleDTO. GetSqlString appends an AND fragment for each non-blank
 * condition, and GetParams adds the matching SqlParameter under the same test, so the two must
 * change together. The branch permission filter applies to every operator except "1001", and only
 * to the flow's own branch.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 无卡礼包发放
    /// </summary>
    public class RptVipCertBagSendAppService : BaseReportAppService<RptVipCertBagSaleDTO>
    {
        /// <summary>
        /// 根据查询条件获取查询数据的SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins drop any flow whose bag set, member, card type, branch or operator row
            // is missing. The WHERE 1=1 is fixed in the text and excludes business_type '0', so
            // each appended fragment starts with AND and {0} may be left empty.
            string mainSql = @"select t_vip_certbags_flow.card_id,t_rm_vip_info.card_no,t_rm_vip_type.[type_name],
		                            t_vip_certbags_flow.certbags_id,t_vip_certbags_set.certbags_name,t_vip_certbags_flow.certbags_price,
		                            t_vip_certbags_flow.sale_num,t_vip_certbags_flow.branch_no,t_bd_branch_info.branch_name,
		                            t_vip_certbags_flow.flow_no,t_vip_certbags_flow.oper_date,t_sys_operator.oper_name
                            from t_vip_certbags_flow join t_vip_certbags_set on t_vip_certbags_flow.certbags_id=t_vip_certbags_set.certbags_id
                            join t_rm_vip_info on t_vip_certbags_flow.card_id=t_rm_vip_info.card_id
                            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                            join t_bd_branch_info on t_vip_certbags_flow.branch_no=t_bd_branch_info.branch_no
                            join t_sys_operator on t_vip_certbags_flow.oper_id=t_sys_operator.oper_id WHERE 1=1 and business_type<>'0' {0}";
            StringBuilder strWhere = new StringBuilder();
            //查询条件
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // @beginDate and @endDate come from GetParams, which also applies the end-of-day
                // and current-time rules.
                strWhere.Append(" AND t_vip_certbags_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_vip_certbags_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A prefix match, because GetParams appends % to branch_no.
                strWhere.Append(" AND t_vip_certbags_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vip_type") && !String.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // vip_type is an exact match on the member's card type; GetParams adds no wildcard
                // for it.
                strWhere.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  t_vip_certbags_flow.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // plan_no filters the flow number, and GetParams wraps it in % on both sides, so
                // any flow number containing the text matches.
                strWhere.Append(" AND t_vip_certbags_flow.flow_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("certbags_id") && !String.IsNullOrEmpty(conditions["certbags_id"].ToObject<string>().Trim()))
            {
                // certbags_id is likewise a contains match: "7" becomes "%7%".
                strWhere.Append(" AND t_vip_certbags_flow.certbags_id LIKE @certbags_id");
            }
            //权限处理
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // grantBranch is fetched for every operator, with the last GetGrantBranch argument
            // true here, but it is only used below for operators other than "1001".
            if (currentOperId != "1001")
            {
                // Reduces to: a branch other than "0000", or "0000" with area login. Head office
                // without area login is not restricted.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // The grant list is concatenated into IN(...) text; it is not a parameter.
                        strWhere.Append(" AND t_vip_certbags_flow.branch_no IN(" + grantBranch + ")");
                    }
                    else
                    {
                        // An empty grant makes the report empty.
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            //SQL替换
            string strSqlWhere = strWhere.ToString();
            // No WHERE keyword is added here because mainSql already has one; with no conditions,
            // {0} becomes an empty string.
            string reSql = string.Format(mainSql, strSqlWhere);

            return reSql;
        }

        /// <summary>
        /// 求和SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only sale_num is totalled; prices are not summed.
            return @"SUM(sale_num) AS sale_num";
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Orders rows by gift bag, then by card.
            return "certbags_id,card_id";
        }
        /// <summary>
        /// 组合查询参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Uses the same key tests as GetSqlString, so each placeholder receives a value.
            List<SqlParameter> outlist = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that parses to null falls back to a far-past floor.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) dateBegin = beginDate.Value;
                outlist.Add(new SqlParameter("@beginDate", dateBegin));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dateEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is capped at time when time is given. An
                    // earlier one becomes 23:59:59 of that day, and a null parse uses a far-future
                    // ceiling.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateEnd = time.Value;
                    }
                    else
                    {
                        dateEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                outlist.Add(new SqlParameter("@endDate", dateEnd));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !String.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // Trimmed but given no wildcard, for the exact = comparison.
                outlist.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !String.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // % on both sides turns plan_no into a contains match on flow_no.
                outlist.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("certbags_id") && !String.IsNullOrEmpty(conditions["certbags_id"].ToObject<string>().Trim()))
            {
                outlist.Add(new SqlParameter("@certbags_id", "%" + conditions["certbags_id"].ToObject<string>().Trim() + "%"));
            }
            return outlist;
        }
    }
}
