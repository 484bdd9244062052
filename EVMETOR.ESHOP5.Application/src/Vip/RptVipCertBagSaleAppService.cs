/*
 * Builds the VIP gift-bag sale report query. GetSqlString fills the {0} slot of a fixed join over
 * the flow, gift-bag, VIP, VIP type, branch and operator tables with one AND clause per filter
 * present in conditions, plus a branch-permission clause. GetParams supplies the matching
 * SqlParameter values. Both methods test each key with the same non-blank check, so every @name
 * that enters the SQL gets one parameter, and a blank filter adds neither. GetSumSqlString and
 * GetDefaultSort give the base report class the summed column and the fallback order.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP发起礼包销售单查询
    /// </summary>
    public class RptVipCertBagSaleAppService : Core.BaseReportAppService<RptVipCertBagSaleDTO>
    {
        /// <summary>
        /// Returns SQL with named placeholders only; the values come from GetParams, so a new
        /// filter must be added to both methods under the same key and parameter name.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Inner joins drop any flow row that has no matching gift bag, VIP, VIP type, branch
            // or operator row; only rows with business_type '0' are selected.
            string templateSql = @"select t_vip_certbags_flow.card_id,t_rm_vip_info.card_no,t_rm_vip_type.[type_name],
		                            t_vip_certbags_flow.certbags_id,t_vip_certbags_set.certbags_name,t_vip_certbags_flow.certbags_price,
		                            t_vip_certbags_flow.sale_num,t_vip_certbags_flow.branch_no,t_bd_branch_info.branch_name,
		                            t_vip_certbags_flow.flow_no,t_vip_certbags_flow.oper_date,t_sys_operator.oper_name
                            from t_vip_certbags_flow join t_vip_certbags_set on t_vip_certbags_flow.certbags_id=t_vip_certbags_set.certbags_id
                            join t_rm_vip_info on t_vip_certbags_flow.card_id=t_rm_vip_info.card_id
                            join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                            join t_bd_branch_info on t_vip_certbags_flow.branch_no=t_bd_branch_info.branch_no
                            join t_sys_operator on t_vip_certbags_flow.oper_id=t_sys_operator.oper_id WHERE 1=1 and business_type='0' {0}";
            // Every clause appended below starts with a space and AND, so any combination can
            // follow WHERE 1=1.
            StringBuilder subSql = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                subSql.Append(" AND t_vip_certbags_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                subSql.Append(" AND t_vip_certbags_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE does a prefix match here because GetParams appends %, e.g. branch_no 01
                // matches 0101 and 01A.
                subSql.Append(" AND t_vip_certbags_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                // VIP type is an exact match with no wildcard.
                subSql.Append(" AND t_rm_vip_info.card_type=@vip_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                subSql.Append(" AND  t_vip_certbags_flow.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // The plan_no filter is applied to flow_no; its value is wrapped in % on both
                // sides, so it matches anywhere in the number.
                subSql.Append(" AND t_vip_certbags_flow.flow_no LIKE @plan_no");
            }
            if (conditions.ContainsKey("certbags_id") && !string.IsNullOrEmpty(conditions["certbags_id"].ToObject<string>().Trim()))
            {
                subSql.Append(" AND t_vip_certbags_flow.certbags_id LIKE @certbags_id");
            }
            //FOR 权限
            string strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                //0000 :总部.如果是总部.但是区域登录为true时,是区域登录.不是总部登录
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(strBranch))
                    {
                        subSql.Append(" AND t_vip_certbags_flow.branch_no IN(" + strBranch + ")");
                    }
                    else
                    {
                        // With no granted branches, the always-false 1=2 makes the report empty
                        // instead of unrestricted.
                        subSql.Append(" AND 1=2");
                    }
                }
            }
            var die = subSql.ToString();
            // The template's only brace pair is {0}, so Format just inserts the collected clauses.
            var sql = string.Format(templateSql, die);
            return sql;
        }
        /// <summary>
        /// 需要统计的销售数量
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The alias keeps the name sale_num, the same as the DTO property.
            return "SUM(sale_num) AS sale_num";
        }
        /// <summary>
        /// 默认排序字段为礼包编码和会员ID
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "certbags_id,card_id";
        }
        /// <summary>
        /// time is the cutoff used when the end date reaches today; if it is null, the end of the
        /// given day is used instead.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                // The 1900-01-01 floor stays only when the value converts to null, so @beginDate
                // is still bound.
                if (beginDate.HasValue) begin = beginDate.Value;
                sqlParameters.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The 9999-01-01 ceiling applies only when the value converts to null.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with time given, uses time as the bound, e.g.
                    // end date today and time 15:20 gives 15:20 today. An earlier end date at
                    // midnight becomes 23:59:59 of that day, so the whole day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes the branch filter a prefix match; card_id and card_no below
                // work the same way.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // A leading and trailing % let the number match anywhere; certbags_id below is
                // matched the same way.
                sqlParameters.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("certbags_id") && !string.IsNullOrEmpty(conditions["certbags_id"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@certbags_id", "%" + conditions["certbags_id"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameters;
        }
    }
}
