/*
 * Lists suppliers that have no t_bd_supcust_item row, turning sale and checkout codes into display
 * text. GetSqlString adds an optional supplier filter and the same branch_grant rules as the
 * no-business report. GetParams supplies only @Suppliert, under the same blank test as the clause
 * that uses it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemNoSupcustAppService : BaseReportAppService<RptItemNoSupcustDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sb = new StringBuilder();
            // There is no date range here, so no date parameters are needed. check_out_day and
            // check_out_date are returned as stored, so they may be null.
            sb.Append(@"  select  supcust_no,
	                        sup_name,  
	                        sub_no, 
	                         po_cycle , 
                            (case sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'D' then '租赁' when 'E' then '自产' when 'F' then '扣率代销'  end)as sale_way  ,
                            sale_way as sale_way1 , 
	                        oper_id , 
                            (SELECT oper_name FROM t_sys_operator WHERE t_sys_operator.oper_id=t_bd_supcust_info.oper_id)AS oper_name,
                            (case check_out_flag when 0 then '临时指定' when 1 then '货到付款' when 2 then '指定账期' when 3 then '指定日期' end) as check_out_flag,
                            check_out_flag as check_out_flag1, 
	                        check_out_day , 
	                        check_out_date, 
	                         credit_amt 
                        from t_bd_supcust_info
                        where supcust_flag = 'S'
                        and supcust_no not in (select distinct supcust_no from t_bd_supcust_item)						
                        {0}");
            var conditionStr = new StringBuilder();


            #region 拼接条件
            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Partial match: GetParams wraps the value as "%value%", so "12" finds 012 and
                // 120.
                conditionStr.Append(" AND supcust_no like @Suppliert");
            }
            #endregion
            // Operator "1001" bypasses the branch filter entirely.
            if (currentOperId != "1001")
            {
                var branchSrv = new Domain.Bas.Implement.BranchService();
                var branch = branchSrv.GetBranchInfo(currentBranchNo);
                if (branch != null)
                {
                    // trade_type "1" restricts rows to the branch's own number. Other branches
                    // under a header other than "0000" see only header-granted suppliers, and only
                    // when isSupVisible is "1".
                    if (branch.trade_type == "1" || branch.branch_header != "0000")
                    {
                        string branchNo = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                        if (branch.trade_type == "1")
                        {
                            conditionStr.AppendFormat(" and ( branch_grant = '{0}' ", branchNo);
                            conditionStr.Append(" )");
                        }
                        else
                        {
                            // Starting from 1=2 makes the group false unless the or clause is
                            // appended. Example: header "0200" with isSupVisible "0" gives " and (
                            // 1=2  )" and no rows.
                            conditionStr.AppendFormat(" and ( 1=2 ");
                            if (branch.isSupVisible == "1")
                            {
                                conditionStr.AppendFormat(" or branch_grant = '{0}' ", branchNo);
                            }
                            conditionStr.Append(" )");
                        }
                    }
                    else
                    {
                        // A branch whose header is "0000" and whose trade_type is not "1" sees
                        // suppliers granted to "0000".
                        conditionStr.AppendFormat(" and branch_grant = '{0}' ", "0000");
                    }
                }
                else
                {
                    // If the current branch is not found, the query returns no rows.
                    conditionStr.Append(" and 1=2 ");
                }
            }
            string conditionsStr = conditionStr.Length > 0 ? conditionStr.ToString() : "";
            // string.Format fills {0}; with no filters, the query keeps only the supplier flag and
            // NOT IN conditions.
            string sqlStr = string.Format(sb.ToString(), conditionsStr);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {
            return "";
        }
        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            #region 条件参数

            if (conditions.ContainsKey("supcust_no")
                && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Must stay keyed to the same test as the clause in GetSqlString, or @Suppliert
                // would be missing or extra.
                sqlParams.Add(new SqlParameter("@Suppliert", "%" + conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return sqlParams;
        }
    }
}
