/*
 * Builds the SQL and parameters for a member satisfaction report. It joins order evaluation rows
 * to member, salesperson and branch info and shows the 1 to 5 service and environment scores as
 * labels with stars. GetSqlString appends one filter clause for each supplied condition, and
 * GetParams adds the matching SqlParameter under the same test, so the two methods must be changed
 * together. Branch visibility depends on the operator, the login branch and area login, with the
 * base GetGrantBranch result written into the SQL. Rows sort newest oper_date first by default.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员满意度调查
    /// </summary>
    public class RptVipPJQueryForEnvironmentAndServeAppService : BaseReportAppService<RptVipPJQueryForEnvironmentAndServeDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" select  b.card_id ,");
            strSql.Append(" dbo.fn_getName_Tel_Show('0',b.vip_name) as vip_name ,");
            strSql.Append(" c.sale_id as sale_man ,");
            strSql.Append(" c.sale_name as sale_man_name ,");
            strSql.Append(" a.orderno ,");
            strSql.Append(" a.order_date ,");
            strSql.Append(" a.branch_no ,");
            strSql.Append(" d.branch_name ,");
            // For example, score_sve 4 shows as 好评【★★★★】 and 2 shows as 差评【★★】. Any value outside
            // 1 to 5, including null, falls to the else branch and shows as an empty string.
            strSql.Append("(case a.score_sve when 1 then '差评'+'【★】' when 2 then '差评'+'【★★】' when 3 then '中评'+'【★★★】' when 4 then '好评'+'【★★★★】' when 5 then '好评'+'【★★★★★】' else '' end )  as score_sve ,"); //（1-5星）
            strSql.Append("(case a.score_env when 1 then '差评'+'【★】' when 2 then '差评'+'【★★】' when 3 then '中评'+'【★★★】' when 4 then '好评'+'【★★★★】' when 5 then '好评'+'【★★★★★】' else '' end )  as score_env ,"); //（1-5星）
            strSql.Append(" a.adultscontent ,");//评论内容
            strSql.Append(" a.oper_date ,");
            strSql.Append(" a.oper_man ,");
            strSql.Append(" dbo.fn_getName_Tel_Show('1',a.opertel) as opertel");
            strSql.Append(" from    dbo.wxsf_vip_sale_evaluate a");
            strSql.Append(" left join dbo.t_rm_vip_info b on b.openid = a.openid");
            strSql.Append(" left join dbo.t_rm_saleman c on b.sale_id = c.sale_id");
            strSql.Append(" left join dbo.t_bd_branch_info d on a.branch_no = d.branch_no");
            // Only evaluations with at least one score are kept. The constant 1=1 lets every later
            // filter begin with " and".
            strSql.Append(" where 1=1 and (isnull(a.score_sve,'') <> '' or isnull(a.score_env,'') <> '') ");

            // A date filter is added only when its key is present and its text is non-blank after
            // trimming, which is the same test GetParams uses to add @beginDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strSql.Append(" and a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSql.Append(" and a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This is a LIKE filter because GetParams appends "%" to the value, which turns it
                // into a prefix match.
                strSql.Append(" and b.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strSql.Append(" and b.card_id LIKE @card_id");
            }
            // The score filters are added whenever the key exists, with no blank check, and they
            // use exact equality.
            if (conditions.ContainsKey("score_sve"))
            {
                strSql.Append(" and a.score_sve=@score_sve");
            }
            if (conditions.ContainsKey("score_env"))
            {
                strSql.Append(" and a.score_env=@score_env");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strSql.Append(" and a.branch_no LIKE @branch_no ");
            }
            //门店权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                // Under login branch "0000" with area login, rows are restricted to branches whose
                // first four characters are in the grant list, and an empty list adds no
                // restriction. With "0000" and no area login, neither branch of this test applies,
                // so no restriction is added.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // 区域登录
                        strSql.Append(" and left(a.branch_no,4) in (" + grantBranch + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // 门店登录
                        if (currentBranchTradeType == "1")
                        {
                            // With trade type "1", the grant value is compared against
                            // branch_header, and also against the branch itself when that branch
                            // has trade type '1'.
                            strSql.AppendFormat(" and left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);  //判断是否为总店或总店自身门店
                        }
                        else
                        {
                            // The grant value is written straight into the SQL, so it must already
                            // be a valid SQL literal here and in the IN lists.
                            strSql.AppendFormat(" and left(a.branch_no,4)={0}", grantBranch); //门店单独登录
                        }
                    }
                    else
                    {
                        // A login branch other than "0000" with no grant branch gets an
                        // always-false condition and so sees no rows.
                        strSql.Append(" and 1=2");
                    }
                }
            }

            return strSql.ToString();
        }

        protected override string GetSumSqlString()
        {
            // This report supplies an empty summary query string.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to a fixed early default, so the lower
                // bound still binds.
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                {
                    beginTime = begin.Value;
                }
                paras.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    // An end date of today or later, with a time supplied, uses that time as the
                    // cutoff. An earlier end date becomes that day at 23:59:59, so the whole day
                    // is included. A value that converts to null keeps the fixed far-future
                    // default.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // For example, "S01" becomes "S01%", which matches any salesperson id starting
                // with S01. card_id and branch_no are built the same way.
                paras.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("score_sve"))
            {
                // The scores are bound as integers so that they compare numerically with the score
                // columns.
                paras.Add(new SqlParameter("@score_sve", conditions["score_sve"].ToObject<int>()));
            }
            if (conditions.ContainsKey("score_env"))
            {
                paras.Add(new SqlParameter("@score_env", conditions["score_env"].ToObject<int>()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }
    }
}
