/*
 * Builds the SQL text and parameter list for a report of count-card sheets in t_rm_vip_stored. It
 * keeps only sheets whose service in t_rm_vip_storedinfo has a stored_flag other than '0', and it
 * turns flag codes into display labels for export. GetSqlString combines fixed predicates,
 * optional prefix filters and branch-permission clauses into one WHERE clause. GetParams creates
 * the matching parameters under identical key tests for the dates and text filters, so a new
 * filter belongs in both. GetSumSqlString totals real_money and GetDefaultSort orders by sheet_no,
 * both by result alias. HandleExportDatas rewrites the two flag fields in place after the base
 * handling runs.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 不限次卡领用统计 
    /// </summary>
    public class RptJCQueryNoLimitCountDTO : BaseReportDTO
    {
        public string sheet_no { set; get; }
        /// <summary>
        /// Holds the raw code '0', '1' or '2' from the query until HandleExportDatas replaces it
        /// with a label.
        /// </summary>
        public string approve_flag { set; get; }
        public string cust_no { set; get; }
        public string cust_name { set; get; }
        /// <summary>
        /// Holds the t3 code; the query drops '0', and HandleExportDatas turns the value into a
        /// card-type label.
        /// </summary>
        public string stored_flag { set; get; }
        public string server_no { set; get; }
        public string server_name { set; get; }
        public int ret_num { set; get; }
        /// <summary>
        /// Total for the report; GetSumSqlString sums this alias.
        /// </summary>
        public decimal? real_money { set; get; }
        public string recharge_branch_no { set; get; }
        public string recharge_branch_name { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? recharge_date { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { set; get; }
        public string tel_no { set; get; }
        public string sale_man { set; get; }
        public string sale_man_name { set; get; }
        public string oper_id { set; get; }
        public string oper_name { set; get; }
        public string memo { set; get; }
    }
    public class RptJCQueryNoLimitCountAppService : BaseReportAppService<RptJCQueryNoLimitCountDTO>
    {
        /// <summary>
        /// Returns the SELECT with the WHERE clause in place of {0}, the template's only braces. An
        /// optional filter is added only when its key exists and its trimmed string is non-empty.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // t3 is matched on server_no alone, with no branch condition. A server_no present in
            // several t3 rows repeats the sheet, and DISTINCT merges those copies only when every
            // selected column is equal. t4 is comma-joined and tied to t2 only by a predicate in
            // whereSql.
            string sql = @" 
  select distinct t2.sheet_no,t2.cust_no,dbo.fn_getName_Tel_Show('0',t2.cust_name) as cust_name,

		 t3.server_no,t3.server_name,t2.Real_money as real_money,
	    t2.Ret_num as ret_num,dbo.fn_getName_Tel_Show('1',t2.tel_no) as tel_no,t2.memo,t3.stored_flag,t2.branch_no as recharge_branch_no,t4.branch_name as recharge_branch_name,t2.valid_date,t2.sale_man,
		sale_man_name = (select sale_name from t_rm_saleman where sale_id = t2.sale_man ),t2.approve_date as recharge_date,
		t_sys_operator.oper_id,
		t_sys_operator.oper_name,
		t2.approve_flag
  from  t_rm_vip_stored t2 left join t_rm_vip_storedinfo t3 on t2.server_no = t3.server_no
									left join t_sys_operator on t2.oper_id = t_sys_operator.oper_id,
      t_bd_branch_info t4 
 {0}";

            StringBuilder whereSql = new StringBuilder();  //限制条件
            // Keeps sheets whose approve_flag is '0', '1' or '2', the three codes that
            // HandleExportDatas labels.
            whereSql.Append(" AND t2.approve_flag in ('0','1','2')");
            // Without this predicate, t4 would be cross joined to every sheet.
            whereSql.Append(" AND t2.branch_no = t4.branch_no");
            // Testing a t3 column in WHERE drops sheets with no t3 match, because a NULL
            // stored_flag fails !=. The left join to t3 therefore behaves as an inner join.
            whereSql.Append(" and t3.stored_flag!='0' ");
            // 'N'='N' is always true, so this clause removes no row whatever valid_date holds.
            whereSql.Append(" and (t2.valid_date<=CONVERT(VARCHAR(10),DATEADD(MONTH,1,GETDATE()),121) OR 'N'='N')");

            // The inclusive date bounds test t2.approve_date, with values computed in GetParams.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.approve_date <= @endDate ");
            }
            // Text filters are LIKE prefix matches, because GetParams appends '%': "ab" becomes
            // "ab%". cust_name and tel_no match the raw t2 columns, not the output of
            // fn_getName_Tel_Show.
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // server_id and stored_flag filter on t3, whose rows are already limited to
                // stored_flag values other than '0'.
                whereSql.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("stored_flag") && !string.IsNullOrEmpty(conditions["stored_flag"].ToObject<string>().Trim()))
            {
                // Matches the stored code by prefix, so "1" becomes "1%". It does not match the
                // label shown in export.
                whereSql.Append(" AND t3.stored_flag LIKE @stored_flag");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.oper_id LIKE @oper_id");
            }

            // grantedBranch enters the SQL as literal text, so it must already be valid inside IN
            // (...) and after =.
            string grantedBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            #region 权限控制
            // Operator id "1001" gets neither the salesman filter nor any branch limit.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // Uses @sale_id, which GetParams adds whenever sale_flag is true.
                    whereSql.Append(" and( t2.sale_man = @sale_id ) ");
                }
                // For branch "0000" with area login, rows are limited to the granted list unless
                // it is empty. For "0000" without area login, no branch limit is added.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantedBranch))
                        whereSql.Append(" and left(t2.branch_no,4) in (" + grantedBranch + ") ");
                }
                else if (currentBranchNo != "0000")
                {
                    // Any other branch with an empty granted list gets 1=2, so no sheets are
                    // returned.
                    if (!string.IsNullOrEmpty(grantedBranch))
                    {
                        // Trade type "1" accepts branches headed by the granted value, plus that
                        // value itself when its trade_type is '1'. Otherwise the first four
                        // characters of t2.branch_no must equal the granted value.
                        if (currentBranchTradeType == "1")
                        {
                            whereSql.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantedBranch);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND left(t2.branch_no,4)={0}", grantedBranch);
                        }
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
            }
            #endregion

            // The status and join predicates are always present, so a WHERE clause is always
            // emitted.
            var whereStr = whereSql.Length > 0 ? $" WHERE 1=1 {whereSql.ToString()}" : ""; //附加Where条件，存储过程中，如果不定义Where 1=1那么在后面第一次进行AND判断时就会报错 

            string sqlstr = string.Format(sql, $"{whereStr}");

            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            // Sums the real_money output alias; SUM skips rows where it is NULL.
            return  "SUM(real_money) AS real_money";
        }
        protected override string GetDefaultSort()
        {
            return "sheet_no desc"; //默认按哪个字段哪种顺序排序
        }
        /// <summary>
        /// time is consulted only for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin value converts to null, 1900-01-01 00:00:00 serves as the lower
                // bound.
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
                // This fallback remains only when the end value converts to null.
                DateTime endenddatetime = new DateTime(9999, 1, 1, 0, 0, 0);
                //如果结束日期为当前日期，则用当前时间
                //否则，则用结束日期的最大时间
                if (endtime != null)
                {
                    // Today or any later date takes the caller's time if one is given. Otherwise
                    // 23:59:59 is added, so an end value of 00:00:00 on a past day becomes
                    // 23:59:59 of that day.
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
            if (conditions.ContainsKey("stored_flag") && !string.IsNullOrEmpty(conditions["stored_flag"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@stored_flag", conditions["stored_flag"].ToObject<string>().Trim() + "%"));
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
                // A missing sale_id key or a null value yields "", which matches only an empty
                // sale_man.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }
            return parameters;
        }
        /// <summary>
        /// Runs the base handling first, then overwrites the codes with labels. Afterwards the
        /// objects hold labels, so later logic that compares codes on them will no longer match.
        /// </summary>
        protected override void HandleExportDatas(List<RptJCQueryNoLimitCountDTO> lst)
        {
            base.HandleExportDatas(lst);
            string stored_flag;
            string approve_flag;
            foreach (var newo in lst)
            {
                // Reset for every row, so a code with no case, including null, becomes "" instead
                // of keeping the previous row's label.
                stored_flag = "";

                // Maps '0' ordinary, '1' monthly, '2' quarterly, '3' yearly and '4' half-yearly
                // card. Note that '4' is half-yearly and '3' is yearly.
                switch (newo.stored_flag)
                {
                    case "0":
                        stored_flag = "普通卡";
                        break;
                    case "1":
                        stored_flag = "月卡";
                        break;
                    case "2":
                        stored_flag = "季卡";
                        break;
                    case "3":
                        stored_flag = "年卡";
                        break;
                    case "4":
                        stored_flag = "半年卡";
                        break;
                }
                newo.stored_flag = stored_flag;


                // Same per-row reset for the approval label.
                approve_flag = "";

                // Maps '0' not approved, '1' approved and '2' returned. These match the codes the
                // query keeps.
                switch (newo.approve_flag)
                {
                    case "0":
                        approve_flag = "未审核";
                        break;
                    case "1":
                        approve_flag = "已审核";
                        break;
                    case "2":
                        approve_flag = "已退单";
                        break;
                }
                newo.approve_flag = approve_flag;
            }
        }
    }
}
