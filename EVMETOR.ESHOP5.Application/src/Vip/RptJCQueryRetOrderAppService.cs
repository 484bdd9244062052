/*
 * Builds the SQL and parameters for a detail report of returned count-based items, reading flow
 * rows from t_rm_vip_stored_saleflow and mapping each to RptJCQueryRetOrderDTO. GetSqlString
 * appends optional search conditions and the operator's branch scope after the select's built-in
 * WHERE 1=1. GetParams builds parameters for the same keys under identical tests, so any added or
 * renamed filter must change in both. GetSumSqlString totals the returned count and amount, and
 * GetDefaultSort orders by sheet number.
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
    public class RptJCQueryRetOrderAppService : BaseReportAppService<RptJCQueryRetOrderDTO>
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
            #region 查询条件、查询退计次明细表

            //sql
            const string selectSql = @" 
                          select  t1.sheet_no,t2.cust_no,dbo.fn_getName_Tel_Show('0',t2.cust_name) as cust_name,t3.server_name,
		                        (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t3.server_id) server_id,
		                        t1.consume_count as ret_count,dbo.fn_getName_Tel_Show('1',t2.tel_no) as tel_no,t1.memo,t1.branch_no as ret_branch_no,t4.branch_name as ret_branch_name,t1.sale_man,
		                        sale_man_name = (select sale_name from t_rm_saleman where sale_id = t1.sale_man ),t1.approve_date as ret_date,
		                        t_sys_operator.oper_id,
		                        t_sys_operator.oper_name,
                                t1.consume_amt as ret_money
                          from   t_rm_vip_stored_saleflow t1 
                                left join t_sys_operator on t1.oper_id = t_sys_operator.oper_id
		                         left join t_rm_vip_stored t2 on t1.sheet_no = t2.sheet_no and t1.server_no = t2.server_no and t1.branch_no = t2.branch_no
		                        left join t_rm_vip_storedinfo t3 on t1.server_no = t3.server_no 
                                and t1.branch_no = (CASE t3.branch_no WHEN 'ALL' THEN t1.branch_no ELSE t3.branch_no END)
                               left join t_bd_branch_info t4 on t1.branch_no = t4.branch_no
                           WHERE 1=1  ";

            // The select takes ret_count and ret_money from the flow row's consume_count and
            // consume_amt. It reaches t2 by sheet, service and branch together, and t3 by service,
            // where a t3 branch_no of 'ALL' matches any branch. The select already ends in WHERE
            // 1=1, so each condition built here must begin with AND.
            StringBuilder filter = new StringBuilder();


            // Keeps only flow rows whose memo ends with the fixed return marker text.
            filter.Append(@" and (t1.memo like '%计次退单' or (t1.memo like '%计次退单' and T1.sale_way = 'B'))");


            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range is tested on the flow row's approve_date, which the select
                // outputs as ret_date.
                filter.Append(@" AND t1.approve_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t1.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !String.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // cust_name and tel_no are tested on t2. When these filters are used, flow rows
                // with no matching t2 row drop out; without them those rows are kept.
                filter.Append(@" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // sheet_no, branch_no and oper_id are tested on the flow row t1, server_id on t3's
                // code, and server_no on t2.
                filter.Append(@" AND t1.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !String.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !String.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !String.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t1.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t1.oper_id LIKE @oper_id");
            }



            #region 区域权限

            // scopeFilter is inserted as raw SQL text, so it must be a valid list for IN (...) and
            // a single value for =.
            var scopeFilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips the salesperson filter and every branch limit.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // The match is on the flow row's own sale_man, not the recharge record's.
                    filter.Append(@" and( t1.sale_man = @sale_id ) ");
                }

                // Branch "0000" with area login limits by the first four characters of the flow
                // row's branch; for example "000101" compares as "0001". An empty scope adds
                // nothing.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!String.IsNullOrEmpty(scopeFilter))
                    {
                        filter.Append(" and left(t1.branch_no,4) in (" + scopeFilter + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // 非总部级账户登录
                    if (!String.IsNullOrEmpty(scopeFilter))
                    {
                        // Trade type "1" also admits branches whose branch_header is the scope
                        // value, and the scope branch itself when its trade_type is '1'.
                        if (currentBranchTradeType == "1")
                        {
                            // 批发权限 
                            filter.AppendFormat(@" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", scopeFilter);
                        }
                        else
                        {
                            filter.AppendFormat(@" AND left(t1.branch_no,4)={0}", scopeFilter);
                        }
                    }
                    else
                    {
                        // A non-"0000" operator without a granted scope gets an always-false
                        // condition, so no rows come back.
                        filter.Append(@" AND 1=2");
                    }
                }
            }
            #endregion

            // Plain concatenation works because selectSql ends with "WHERE 1=1" followed by
            // spaces, and every condition starts with a space.
            string sql = selectSql + filter.ToString();

            return sql;
            #endregion
        }

        protected override string GetSumSqlString()
        {
            // ret_count and ret_money are the select's aliases for consume_count and consume_amt.
            var sql = "sum(ret_count) as ret_count,sum(ret_money) as ret_money";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the conversion yields no value, the lower bound falls back to the year-1900
                // floor so @beginDate still exists.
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
                        // This applies to an end day of today or later, and only when the caller
                        // passed time; otherwise the day-end branch runs.
                        date1 = time.Value;
                    }
                    else
                    {
                        // Adds 23:59:59 to the parsed value, so a midnight end day is included up
                        // to its last second. A value carrying 10:00 would end at 09:59:59 the
                        // next day.
                        date1 = time1.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", date1));
            }
            if (conditions.ContainsKey("cust_name") && !String.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Trimmed, then suffixed with % so the LIKE becomes a prefix match: "Wang" becomes
                // "Wang%".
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
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key or a null value both become an empty string. The parameter
                // is added whenever sale_flag is true, even for operator "1001", whose SQL has no
                // @sale_id.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                list.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }

            // Holds one parameter per placeholder GetSqlString can emit, under the same key tests.
            return list;
        }
    }
}
