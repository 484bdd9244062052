/*
 * Builds the SQL for a detail report of approved count-based recharge records and their remaining
 * counts, one RptJCQueryRemainProjectDTO per row. GetSqlString joins fixed conditions, optional
 * search conditions and the operator's branch scope into a WHERE clause that fills {0} of the
 * select. GetSumSqlString and GetDefaultSort give the base class the total column and the default
 * order, both named by output aliases of the select.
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
    public partial class RptJCQueryRemainProjectAppService : BaseReportAppService<RptJCQueryRemainProjectDTO>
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
            #region 查询条件、查询计次剩余项目表

            //sql
            const string selectSql = @" 
                SELECT DISTINCT t2.sheet_no,t2.cust_no,dbo.fn_getName_Tel_Show('0',t2.cust_name) as cust_name,( SELECT TOP 1 t_bd_base_code.code_name FROM dbo.t_bd_base_code WHERE ( dbo.t_bd_base_code.type_no='JC') AND dbo.t_bd_base_code.code_id=t3.server_id) as server_id,
                t3.server_name,t2.real_money,convert(varchar(20),isnull(t2.ret_num,0)) as remain_count,t2.tel_no,t2.memo,t2.branch_no,t4.branch_name,t2.valid_date,convert(varchar(20),isnull(t3.consum_count,0)) as consum_count,t2.sale_man,
                sale_man_name=(SELECT sale_name FROM dbo.t_rm_saleman WHERE sale_id=t2.sale_man),t2.approve_date as oper_date,o.oper_id,o.oper_name
                
                 FROM dbo.t_rm_vip_stored t2 LEFT JOIN dbo.t_rm_vip_storedinfo t3 ON t2.server_no=t3.server_no
                         LEFT JOIN dbo.t_sys_operator o ON t2.oper_id=o.oper_id,
                         dbo.t_bd_branch_info t4
                {0}";

            // The select uses DISTINCT and joins t3 on server_no only, with no branch match.
            // remain_count comes from t2.ret_num and consum_count from t3, each as text with null
            // turned into 0. server_id is the category name looked up by t3.server_id.
            StringBuilder filter = new StringBuilder();
            // Only approve_flag '1' counts here, a narrower test than the summary report's '1' or
            // '2'.
            filter.Append(@" and t2.approve_flag='1'");
            // t4 is comma-joined, so this condition keeps one branch row per record and supplies
            // branch_name.
            filter.Append(@" and t4.branch_no = t2.branch_no ");
            // Because this tests t3 in the WHERE clause, records with no matching t3 row are
            // dropped despite the LEFT JOIN.
            filter.Append(@" and t3.stored_flag='0' ");
            filter.Append(@" and (t2.valid_date <=CONVERT(VARCHAR(10),DATEADD(MONTH,1,GETDATE()),121) OR 'N'='N')");
            // Each optional filter needs its key present with a non-empty trimmed value. Every @
            // name added here must be supplied as a parameter with the same name when the query
            // runs.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.approve_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !String.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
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
                // The match is on t3.server_id, the code whose category name the select outputs as
                // server_id.
                filter.Append(@" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !String.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("stored_flag") && !String.IsNullOrEmpty(conditions["stored_flag"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t3.stored_flag LIKE @stored_flag");
            }
            if (conditions.ContainsKey("ret_num") && !String.IsNullOrEmpty(conditions["ret_num"].ToObject<string>().Trim()))
            {
                // The ret_num value itself is never read; any non-empty value only keeps records
                // with remaining count above zero.
                filter.Append(@" AND t2.ret_num >0");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                filter.Append(@" AND t2.oper_id LIKE @oper_id");
            }

            #region 区域权限

            // scopeFilter goes into the SQL as raw text, so it must be a valid value list for IN
            // (...) and a single value for =.
            var scopeFilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips both the salesperson filter and the branch limits.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    filter.Append(@" and( t2.sale_man = @sale_id ) ");
                }

                // Branch "0000" with area login compares the first four characters of branch_no
                // against the scope list. An empty scope, or "0000" without area login, leaves
                // branches unrestricted.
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
                        // Trade type "1" also admits branches headed by the scope value, and the
                        // scope branch itself when its trade_type is '1'.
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
                        // No scope for a non-"0000" operator yields an always-false condition and
                        // an empty report.
                        filter.Append(@" AND 1=2");
                    }
                }
            }
            #endregion


            // The fixed conditions make filter non-empty every time, so the WHERE clause is always
            // produced.
            string where = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";

            string sql = string.Format(selectSql, where);

            return sql;
            #endregion
        }

        protected override string GetSumSqlString()
        {
            // Totals the per-record real_money over the filtered rows.
            var sql = "SUM(real_money) AS real_money";

            return sql;
        }

        protected override string GetDefaultSort()
        {
            // sheet_no is an output column of the select; a default sort must name such an alias.
            return "sheet_no desc";
        }

    }
}
