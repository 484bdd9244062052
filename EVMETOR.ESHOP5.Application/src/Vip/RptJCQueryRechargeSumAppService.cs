/*
 * Builds the SQL for a report that totals approved count-based recharge records (t_rm_vip_stored)
 * by service category and service name, one RptJCQueryRechargeSumDTO per group. GetSqlString
 * builds a WHERE clause from fixed conditions, optional search conditions and the operator's
 * branch scope, and places it into the grouped select. GetParams creates the SqlParameters for the
 * same optional conditions. Each placeholder GetSqlString adds needs a parameter built by
 * GetParams under the same key test, so the two methods must change together. GetSumSqlString and
 * GetDefaultSort give the base class a total column and a default order, both named by the
 * select's output aliases.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptJCQueryRechargeSumAppService : BaseReportAppService<RptJCQueryRechargeSumDTO>
    {
        /// <summary>
        /// 根据查询条件，根据操作人员的权限获取相应的sql脚本
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 查询条件、查询计次充值汇总表

            //sql
            const string selectSql = @" 
select (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id =  t2.server_type_code) server_id,
		t3.server_name,(case t3.stored_flag when '0' then convert(varchar(20),sum(tot_num)) else '不限' end) as  tot_num,sum(tot_money) tot_money,sum(real_money) real_money,t2.server_type_code
  from  t_rm_vip_stored t2
        LEFT JOIN dbo.t_rm_vip_storedinfo t3 ON t2.server_no=t3.server_no 
            and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END),
		t_bd_branch_info t4 
  {0}
group by t2.server_type_code,t3.server_name,t3.stored_flag";

            // The select turns server_id into the category name from t_bd_base_code (type 'JC',
            // code_id = server_type_code). tot_num is the summed count as varchar(20) when
            // stored_flag is '0', and a fixed text otherwise, which is why the DTO holds tot_num
            // as a string. The t3 join accepts a t3 row whose branch_no is 'ALL' for any branch.
            // {0} receives the whole WHERE clause built here.
            StringBuilder filter = new StringBuilder();
            // Only records with approve_flag '1' or '2' are counted.
            filter.Append(@" AND (t2.approve_flag = '1' or t2.approve_flag = '2' )");
            // t4 is joined by a comma in FROM, so this condition is what pairs each record with
            // its own branch; without it every record would repeat once per branch and all sums
            // would multiply.
            filter.Append(@" AND t2.branch_no = t4.branch_no");
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty. GetParams repeats exactly this test, so the @beginDate placeholder and
            // its parameter appear together.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.approve_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An inclusive upper bound. GetParams stretches the end day to its last second, or
                // uses the passed-in time for today or later.
                filter.Append(@" AND t2.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !String.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // These LIKE filters are prefix matches, because GetParams trims the input and
                // appends %: "Li" becomes "Li%".
                filter.Append(@" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !String.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !String.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // The match is on the category code t2.server_type_code, not on the category name
                // that the select outputs as server_id.
                filter.Append(@" AND t2.server_type_code LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !String.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.branch_no LIKE @branch_no");
            }




            #region 区域权限

            // scopeFilter is pasted into the SQL as raw text, not as a parameter, so it must
            // already be valid SQL: a value list inside IN (...) and a single value after =.
            var scopeFilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets neither the salesperson filter nor any branch restriction.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // GetParams supplies @sale_id whenever sale_flag is true, as an empty string
                    // when sale_id is missing or null.
                    filter.Append(@" and( t2.sale_man = @sale_id ) ");
                }

                // With branch "0000" and area login, rows are limited by the first four characters
                // of branch_no; for example "000101" compares as "0001". An empty scope here, or
                // "0000" without area login, adds no branch limit.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!String.IsNullOrEmpty(scopeFilter))
                    {
                        filter.Append(" and left(t2.branch_no,4) in (" + scopeFilter + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // 非总部级账户登录

                    if (!String.IsNullOrEmpty(scopeFilter))
                    {
                        // Trade type "1" widens the scope to branches whose branch_header equals
                        // the scope value, plus that branch itself when its trade_type is '1'.
                        if (currentBranchTradeType == "1")
                        {
                            // 批发权限 
                            filter.AppendFormat(@" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", scopeFilter);
                        }
                        else
                        {
                            filter.AppendFormat(@" AND left(t2.branch_no,4)={0}", scopeFilter);
                        }
                    }
                    else
                    {
                        // A non-"0000" operator with no granted scope gets an always-false
                        // condition, so the report is empty rather than unrestricted.
                        filter.Append(@" AND 1=2");
                    }
                }
            }
            #endregion


            // filter always holds the two fixed conditions, so the WHERE is always emitted; "1=1"
            // lets every appended condition start with AND.
            string where = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";

            string sql = string.Format(selectSql, where);

            return sql;
            #endregion
        }

        protected override string GetSumSqlString()
        {
            // real_money is the select's alias for the grouped sum, so this adds up the group
            // totals.
            var sql = "SUM(real_money) AS real_money";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            // server_id in the output is the looked-up code_name, so the default order is by
            // category name text.
            return "server_id desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields no value, the bound falls back to the year-1900 floor
                // so the placeholder still has a parameter.
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (time1.HasValue)
                {
                    date1 = time1.Value;
                }

                list.Add(new SqlParameter("@beginDate", date1));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["endDate"].ToObject<DateTime?>();
                // Without a converted value the upper bound defaults to the year-9999 ceiling.
                DateTime date1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (time1.HasValue)
                {
                    // 如果查询时间是今天，则查询结束时间为当前时间
                    if (DateTime.Compare(time1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Any end day on or after today takes the caller's time, but only when
                        // time has a value; with time null even today goes to the branch below.
                        date1 = time.Value;
                    }
                    else
                    {
                        // Adds 23:59:59 to the parsed value, so an end day given at midnight
                        // covers that whole day. A value of 10:00 would instead end at 09:59:59
                        // the next day.
                        date1 = time1.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", date1));
            }
            if (conditions.ContainsKey("cust_name") && !String.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Trimmed and given a trailing % to match the LIKE clause added in GetSqlString.
                list.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tel_no") && !String.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@tel_no", conditions["tel_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_id") && !String.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !String.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing key or a null value both become an empty string, so @sale_id always
                // exists when sale_flag is true, even for operator "1001" whose SQL does not use
                // it.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                list.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }


            return list;
        }
    }
}
