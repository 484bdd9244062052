/*
 * Counts the member cards linked to each salesperson through sale_id, per branch. The query is a
 * UNION of two grouped selects. The first covers salespeople tied to a real branch. The second
 * covers those whose branch_no is ALL, and reports them under the branch ALL. Both halves share
 * the search conditions in slot {0}, but only the first half takes the branch-access filter in
 * {1}. GetParams adds a parameter for each placeholder GetSqlString can write, using the same
 * tests, and the base service applies the vipnums total and sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaleManCreateVipAppService : BaseReportAppService<RptSaleManCreateVipDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Conditions on b, the member table, sit in the WHERE clause after a LEFT JOIN. So
            // when a date or card_type filter is set, salespeople with no matching member drop out
            // instead of showing 0. UNION also removes duplicate rows across the two halves.
            string sql = @"  select a.branch_no,c.branch_name,a.sale_id,a.sale_name,count(b.card_id) as vipnums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id
                                left join t_bd_branch_info c on a.branch_no=c.branch_no 
                                where 1=1 AND UPPER(a.branch_no)!='ALL' {0}{1} group by a.branch_no,c.branch_name,a.sale_id,a.sale_name
                                union
                                select 'ALL' AS branch_no,'所有门店' as branch_name,a.sale_id,a.sale_name,count(b.card_id) as vipnums 
                                from t_rm_saleman a 
                                left join t_rm_vip_info b on a.sale_id=b.sale_id  
                                where UPPER(a.branch_no)='ALL' {0} 
                                group by a.sale_id,a.sale_name";
            var strWhereSql = new StringBuilder();

            // These filters go into {0} and so apply to both halves of the union. For example, a
            // branch_no filter of 01 matches no ALL rows. sale_man uses LIKE but gets no trailing
            // % in GetParams, so it must match in full unless the value holds its own wildcards.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND b.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND a.sale_id like @sale_man ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                strWhereSql.Append(" AND b.card_type like @card_type ");
            }

            var strBranchSql = new StringBuilder();
            string strBranch;

            // Operator 1001 sees all rows. For others, a true sale_flag narrows the result to the
            // salesperson in @sale_id and skips the branch limit. Otherwise, a non-0000 branch, or
            // 0000 under area login, is limited to granted branches by their first four
            // characters, and an empty grant list gives 1=2, which returns no rows.
            if (currentOperId != "1001")
            {
                strBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    strWhereSql.Append(" and( a.sale_id = @sale_id ) ");
                }
                else if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    if (!string.IsNullOrEmpty(strBranch))
                    {
                        // When the current branch's trade type is 1, the granted value is written
                        // in twice. It matches as branch_header, which takes every branch headed
                        // by it, and as a branch of trade type 1 itself.
                        if (currentBranchTradeType == "1")
                        {
                            strBranchSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranch + " or (trade_type = '1' and branch_no =" + strBranch + ") )");
                        }
                        else
                        {
                            strBranchSql.Append(" AND left(a.branch_no,4) IN(" + strBranch + ")");
                        }
                    }
                    else
                    {
                        strBranchSql.Append(" AND 1=2");
                    }
                }
            }

            // {0} is filled into both halves. {1} exists only in the first half, so the ALL rows
            // are never limited by branch grants.
            string strSql = string.Format(sql, strWhereSql.ToString(), strBranchSql.ToString());
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            return "sum(vipnums) as vipnums";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateTime = (DateTime)beginDate;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // For an end date of today or later, the supplied time becomes the upper bound
                    // when there is one. Earlier dates, or a missing time, extend to 23:59:59 of
                    // the chosen day, so date D ends at D 23:59:59.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTime = (DateTime)time;
                    }
                    else
                    {
                        endDateTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameters.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // A missing sale_id key or a null value becomes an empty string. With sale_flag
                // set, the query then matches sale_id '' and still has a value for the
                // placeholder.
                parameters.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : null) ?? ""));
            }
            return parameters;

        }

        protected override string GetDefaultSort()
        {
            // Puts the salespeople with the most members first.
            return "vipnums desc";
        }
    }
}
