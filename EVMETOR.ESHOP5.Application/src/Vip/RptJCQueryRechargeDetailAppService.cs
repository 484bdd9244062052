/*
 * Builds the SQL text and parameter list for a count-card recharge report over approved or
 * returned sheets in t_rm_vip_stored, joined to their service definition, branch and operator.
 * GetSqlString places fixed predicates, optional prefix filters and branch-permission clauses into
 * one WHERE clause. GetParams supplies the parameters for the dates and text filters under the
 * same key tests, so both must change together. The remaining count is reported as text, and
 * totals come from SUM over the real_money alias with default order sheet_no descending.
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
    /// 计次卡充值统计
    /// </summary>
    public partial class RptJCQueryRechargeDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// Filled from t2.Ret_num through the ret_num alias.
        /// </summary>
        public int ret_num { set; get; }
    }
    public class RptJCQueryRechargeDetailAppService : BaseReportAppService<RptJCQueryRechargeDetailDTO>
    {
        /// <summary>
        /// Returns the SELECT with the WHERE clause in place of {0}. The consum_count column is
        /// text: tot_num converted to varchar for stored_flag '0', otherwise '不限'. A sheet with no
        /// t3 row has a NULL stored_flag, which does not match '0' in the simple CASE, so it also
        /// shows '不限'.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //添加(CASE t3.stored_flag WHEN '0' THEN convert(varchar(20),t2.tot_num) ELSE '不限' END) as consum_count,
            //t_rm_vip_stored表连接t_rm_vip_storedinfo条件：t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
             string sql = @" 
  select distinct t2.sheet_no,t2.cust_no,dbo.fn_getName_Tel_Show('0',t2.cust_name) as cust_name,
		(SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t3.server_id) server_id,
		 t3.server_name,t2.Real_money as real_money,
	    t2.Ret_num as ret_num,dbo.fn_getName_Tel_Show('1',t2.tel_no) as tel_no,t2.memo,t2.branch_no as recharge_branch_no,t4.branch_name as recharge_branch_name,t2.valid_date,
		(case t3.stored_flag when '0' then convert(varchar(20),t2.tot_num) else '不限' end) as consum_count,t2.sale_man,
		sale_man_name = (select sale_name from t_rm_saleman where sale_id = t2.sale_man ),t2.approve_date,
		t_sys_operator.oper_id,
		t_sys_operator.oper_name,t2.oper_date as recharge_date,
		t2.pay_way
  from  t_rm_vip_stored t2 left join t_rm_vip_storedinfo t3 on t2.server_no = t3.server_no 
            and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
								left join t_sys_operator on t2.oper_id = t_sys_operator.oper_id,
      t_bd_branch_info t4
 {0}";

            StringBuilder whereSql = new StringBuilder();
            // Only approve_flag '1' or '2' qualifies, so unapproved sheets never appear.
            whereSql.Append(" AND (t2.approve_flag = '1' or t2.approve_flag = '2' )");
            // Ties the comma-joined t4 to the sheet; without it every branch row would pair with
            // every sheet.
            whereSql.Append(" AND t2.branch_no = t4.branch_no");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Filters test t2.approve_date, but recharge_date is t2.oper_date, so the shown
                // date may lie outside the range.
                whereSql.Append(" AND t2.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Text filters are prefix matches, because GetParams appends '%': "ab" becomes
                // "ab%".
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
                // Compares the raw t3.server_id, not the code_name returned in the server_id
                // column.
                whereSql.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t2.branch_no LIKE @branch_no");
            }
            // grantedBranch is inserted as literal SQL text, so it must already be valid inside IN
            // (...) and after =.
            string grantedBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            #region 权限控制
            // Operator id "1001" gets no salesman filter and no branch limit.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( t2.sale_man = @sale_id ) ");
                }
                // For branch "0000" with area login, the granted list applies unless it is empty.
                // For "0000" without area login, nothing is added.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantedBranch))
                        whereSql.Append(" and left(t2.branch_no,4) in (" + grantedBranch + ") ");
                }
                else if (currentBranchNo != "0000")
                {
                    // Any other branch with no granted list gets 1=2, which yields no rows.
                    if (!string.IsNullOrEmpty(grantedBranch))
                    {
                        // Trade type "1" accepts branches headed by the granted value, plus that
                        // value itself when its trade_type is '1'. Otherwise the first four
                        // characters of t2.branch_no must equal it.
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

            // The approval and branch predicates are always appended, so a WHERE clause is always
            // emitted.
            var whereStr = whereSql.Length > 0 ? $" WHERE 1=1 {whereSql.ToString()}" : ""; //附加Where条件，存储过程中，如果不定义Where 1=1那么在后面第一次进行AND判断时就会报错 

            string sqlstr = string.Format(sql, $"{whereStr}");
            return sqlstr;
        }

        protected override string GetSumSqlString()
        {
            // Sums the real_money alias of the result rows.
            return "SUM(real_money) AS real_money";
        }
        protected override string GetDefaultSort()
        {
            return "sheet_no desc"; //默认按哪个字段哪种顺序排序
        }
        /// <summary>
        /// time affects only an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                // A begin value that converts to null falls back to 1900-01-01 00:00:00.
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
                // Kept only when the end value converts to null.
                DateTime endenddatetime = new DateTime(9999, 1, 1, 0, 0, 0);
                //如果结束日期为当前日期，则用当前时间
                //否则，则用结束日期的最大时间
                if (endtime != null)
                {
                    // Today or later with a caller time uses that time. Otherwise 23:59:59 is
                    // added, so a past day at 00:00:00 ends at 23:59:59.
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
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key or a null value becomes "", matching only an empty
                // sale_man.
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }
            return parameters;
        }
    }
}
