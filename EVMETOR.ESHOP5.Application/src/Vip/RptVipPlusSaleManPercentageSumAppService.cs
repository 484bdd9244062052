/*
 * Builds the SQL and parameters for a summary of member plus-flow rows with a positive return_amt.
 * Sales and return amounts are totalled per branch and salesperson. It uses the same filters,
 * grant handling and parameter rules as the detail report, but groups rows before returning them,
 * so it gives one row per branch/salesperson pair.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员提成汇总表
    /// </summary>
    public class RptVipPlusSaleManPercentageSumAppService : BaseReportAppService<RptVipPlusSaleManPercentageSumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Because a.branch_no and a.sale_man are grouping columns, the correlated name
            // subqueries can use them. The conditions inserted at {0} act on single flow rows
            // before grouping.
            string sql = @" SELECT 
	                                a.branch_no, branch_name=(SELECT branch_name FROM t_bd_branch_info WHERE branch_no=a.branch_no), 
	                                a.sale_man, sale_name=(SELECT sale_name FROM t_rm_saleman WHERE sale_id=a.sale_man), 
	                                SUM(sale_amt) AS sale_money, SUM(return_amt) AS dpfm_amt
                                FROM t_rm_vip_plusflow a
                                WHERE a.return_amt > 0 {0}
                                GROUP BY a.branch_no, a.sale_man";
            // Each appended condition must match a parameter added by GetParams under the same
            // test. Otherwise the query refers to an undeclared @ name.
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.sale_man LIKE @sale_man");
            }

            // GrantByBranch limits the flow rows by the operator's permitted branches before
            // grouping, so the totals contain only permitted branches.
            string grantby = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(grantby);
            var result = string.Format(sql, strWhere.ToString());
            return result;
        }

        /// <summary>
        /// 获取默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The default order lists each branch's salespeople together.
            return "branch_no, sale_man";
        }

        /// <summary>
        /// Dates and the two code filters are built as in the detail report. Only the four keys
        /// that GetSqlString checks produce parameters.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime sdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    sdate = date.Value;
                }
                list.Add(new SqlParameter("@beginDate", sdate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // The same end-of-range rule applies: the caller's time for today or later,
                    // otherwise 23:59:59 on the chosen day.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        edate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", edate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string val = conditions["branch_no"].ToObject<string>().Trim();
                // The false argument gives the same matching mode for branch as for sale_man
                // below.
                list.Add(new SqlParameter("@branch_no", GetExactOrPartParam(val, false)));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                string val = conditions["sale_man"].ToObject<string>().Trim();
                list.Add(new SqlParameter("@sale_man", GetExactOrPartParam(val, false)));
            }
            return list;
        }


        /// <summary>
        /// 获取总计的sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Adds up the grouped columns again to give a grand total across all
            // branch/salesperson rows.
            return "SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }

    }

    /// <summary>
    /// 会员提成汇总表 DTO
    /// </summary>
    public class RptVipPlusSaleManPercentageSumDTO : BaseReportDTO
    {
        /// <summary>
        /// Matches the summary query's columns: identifiers and names, plus the two totalled
        /// amounts.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_name { get; set; }
        //销售金额
        public decimal? sale_money { get; set; }
        //返现金额
        public decimal? dpfm_amt { get; set; }
    }
}
