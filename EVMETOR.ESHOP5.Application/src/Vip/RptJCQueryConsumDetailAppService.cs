/*
 * Builds the SQL text and parameter list for a report of count-card consumption rows from
 * t_rm_vip_stored_saleflow, joined to the card sheet, the service definition, the branch and the
 * operator. GetSqlString puts fixed join predicates, optional prefix filters and branch-permission
 * clauses into one WHERE clause. GetParams creates the parameters for those filters. Both methods
 * gate each date bound and text filter with the same key test, so adding a filter means changing
 * both. GetSumSqlString and GetDefaultSort name result-column aliases, and the DTO property names
 * match those aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 计次卡消费汇总
    /// </summary>
    public class RptJCQueryConsumDetailDTO : BaseReportDTO
    {
        public string sheet_no { set; get; }
        public string cust_no { set; get; }
        /// <summary>
        /// cust_name and tel_no are passed through dbo.fn_getName_Tel_Show with '0' and '1'. The
        /// filters, however, match the raw t2 columns, not the values this function returns.
        /// </summary>
        public string cust_name { set; get; }
        /// <summary>
        /// Receives the code_name looked up in t_bd_base_code for type 'JC', not t3.server_id
        /// itself. The server_id filter still compares the raw t3.server_id.
        /// </summary>
        public string server_id { set; get; }
        public string server_name { set; get; }
        /// <summary>
        /// Filled from t1.consume_count; GetSumSqlString totals it.
        /// </summary>
        public int consum_count { set; get; }
        public string consum_branch_no { set; get; }
        public string consum_branch_name { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? consum_date { set; get; }
        public string tel_no { set; get; }
        public string sale_man { set; get; }
        public string sale_man_name { set; get; }
        public string oper_id { set; get; }
        public string oper_name { set; get; }
        public string memo { set; get; }
    }
    public class RptJCQueryConsumDetailAppService : BaseReportAppService<RptJCQueryConsumDetailDTO>
    {


        /// <summary>
        /// Returns the whole SELECT with the WHERE clause substituted for {0}. The template has no
        /// other braces, which string.Format requires. An optional filter is added only when its
        /// key exists and its trimmed string is non-empty.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // t2, t3 and t4 are listed with commas and have no ON clause. Their join predicates
            // are appended to whereSql below, so removing those lines would cross join these
            // tables.
            string sql = @" 
select  t1.sheet_no,t2.cust_no,dbo.fn_getName_Tel_Show('0',t2.cust_name) as cust_name,t3.server_name,
		(SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t3.server_id) server_id,
		t1.consume_count consum_count,dbo.fn_getName_Tel_Show('1',t2.tel_no) as tel_no,t1.memo,t1.branch_no as consum_branch_no,t4.branch_name as consum_branch_name,t1.sale_man,t1.oper_date as consum_date,
		sale_man_name = (select sale_name from t_rm_saleman where sale_id = t1.sale_man ),t1.approve_date,
		t_sys_operator.oper_id,
		t_sys_operator.oper_name
from    t_rm_vip_stored_saleflow t1 left join t_sys_operator on t1.oper_id = t_sys_operator.oper_id,
		t_rm_vip_stored t2,
		t_rm_vip_storedInfo t3,
        t_bd_branch_info t4

{0}";

            StringBuilder whereSql = new StringBuilder();
            whereSql.Append(" AND t1.sheet_no = t2.sheet_no");
            whereSql.Append(" AND t2.server_no = t3.server_no");
            // A t3 row with branch_no 'ALL' matches cards from any branch. If a service has both
            // an 'ALL' row and a row for the card's branch, each flow row is returned once per
            // matching t3 row.
            whereSql.Append(" AND (t2.branch_no = t3.branch_no or t3.branch_no ='ALL')");
            whereSql.Append(" AND t1.branch_no = t4.branch_no");
            // Both date bounds are inclusive and test t1.approve_date; GetParams computes their
            // values.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Each text filter uses LIKE with a parameter that GetParams ends in '%', so it is
                // a prefix match: the input "ab" becomes "ab%".
                whereSql.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t1.oper_id LIKE @oper_id");
            }

            // grantedBranch is spliced into the SQL as text rather than passed as a parameter. It
            // must already be SQL that is valid inside IN (...) and after =.
            string grantedBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            #region 权限控制
            // Operator id "1001" skips this whole region: it gets no salesman filter and no branch
            // limit.
            if (currentOperId != "1001")
            {
                // This clause uses @sale_id, which GetParams adds whenever sale_flag is true.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( t1.sale_man = @sale_id ) ");
                }
                // For branch "0000" with area login, rows are limited to the granted list, or
                // nothing is added when that list is empty. For "0000" without area login, no
                // branch limit is added.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantedBranch))
                        whereSql.Append(" and left(t1.branch_no,4) in (" + grantedBranch + ") ");
                }
                else if (currentBranchNo != "0000")
                {
                    // Any other branch with an empty granted list gets 1=2, which returns no rows.
                    if (!string.IsNullOrEmpty(grantedBranch))
                    {
                        // Trade type "1" accepts branches whose branch_header equals the granted
                        // value, plus that value itself when its trade_type is '1'. Otherwise only
                        // the granted value matches. Both forms compare only the first four
                        // characters of t1.branch_no.
                        if (currentBranchTradeType == "1")
                        {
                            whereSql.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantedBranch);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND left(t1.branch_no,4)={0}", grantedBranch);
                        }
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
            }
            #endregion
            // whereSql always holds the join predicates, so this length test always passes and a
            // WHERE clause is always emitted.
            var whereStr = whereSql.Length > 0 ? $" WHERE 1=1 {whereSql.ToString()}" : ""; //附加Where条件，存储过程中，如果不定义Where 1=1那么在后面第一次进行AND判断时就会报错 

            string sqlstr = string.Format(sql, $"{whereStr}");
            return sqlstr;
        }

        /// <summary>
        /// Names the output alias consum_count rather than t1.consume_count, so it is only valid
        /// against this query's result columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(consum_count) as consum_count";
        }
        protected override string GetDefaultSort()
        {
            return "sheet_no desc"; //默认按哪个字段哪种顺序排序
        }
        /// <summary>
        /// time is read only when an end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin value converts to null, the lower bound falls back to 1900-01-01
                // 00:00:00.
                DateTime starttime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begintime != null)
                {
                    starttime = begintime.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", starttime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endtime = conditions["endDate"].ToObject<DateTime?>();
                // This upper bound stays in use only if the end value converts to null.
                DateTime endenddatetime = new DateTime(9999, 1, 1, 0, 0, 0);
                //如果结束日期为当前日期，则用当前时间
                //否则，则用结束日期的最大时间
                if (endtime != null)
                {
                    // Because of >= 0, today and any later date take the caller's time when one is
                    // given. An earlier date, or a missing time, adds 23:59:59: an end value of
                    // 00:00:00 on a past day becomes 23:59:59 of that day. An end value that
                    // already has a time part is shifted by the same amount.
                    if (DateTime.Compare(endtime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endenddatetime = time.Value;
                    }
                    else
                    {
                        endenddatetime = endtime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endenddatetime));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@tel_no", conditions["tel_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key or a null value becomes "", so the salesman clause then
                // matches only rows whose sale_man is an empty string.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }
            return parameters;
        }
    }
}
