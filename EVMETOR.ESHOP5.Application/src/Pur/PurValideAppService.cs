/*
 * Builds the SQL and parameters for the purchase-order validity report, which lists approved PO
 * orders that are neither processed nor terminated, along with their delivery deadline and the
 * days elapsed since it. GetSqlString assembles the WHERE clause from the JSON conditions and the
 * operator's branch grants, and GetParams supplies the parameters that the clauses name, under the
 * same presence and non-blank checks; the two methods must stay in step. The supplier name is
 * shown only when the current branch may see suppliers and is replaced by a mask otherwise.
 * HasPoGrant reports an operation-right check for the purchase-order function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单有效期应用服务
    /// </summary>
    public class PurValideAppService : BasePurchaseReportAppService<PurValideDTO>
    {
         /// <summary>
         /// Returns the full query text: {0} takes the WHERE clause and {1} takes the supplier-name
         /// expression, both filled in by the final string.Format.
         /// </summary>
         protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
         {
             bool canVisbileSupplier = false;
             BranchService branchService = new BranchService();
             // Branch "0000" can always see supplier names; any other branch can see them only
             // when GetIsSupVisible returns "1".
             if (currentBranchNo == "0000" || branchService.GetIsSupVisible(currentBranchNo) == "1")
             {
                 canVisbileSupplier = true;
             }
             // cha_date is DATEDIFF in days from valid_date to now, so it is positive once the
             // deadline has passed and negative before it. valid_date is cut to its date part
             // through a char(10) conversion, and the order_status codes 0 to 3 are turned into
             // their display text.
             string strSql = @"SELECT 
	                            c.trans_no,  --交易代码   			
	                            c.sheet_no as sheet_no,  --单号            
	                            c.order_man as order_man,  --业务员
                                order_man_name = (select oper_name from t_sys_operator where oper_id = c.order_man),	          
	                            c.oper_id as oper_id,     --操作员	
	                            oper_name = (select oper_name from t_sys_operator where oper_id = c.oper_id),	
	                            convert(datetime, convert(char(10),c.valid_date, 111)) as valid_date,   --交货期限             
	                            c.work_date as oper_date,  --操作日期   
                                DATEDIFF(day,valid_date,getdate()) cha_date, --过期天数      
	                            (case c.order_status  when 0 then '未处理' 
                                when 1 then '部分处理' when 2 then '已处理' when 3 then '已终止'
                                end) as Order_status ,            
	                            c.branch_no as branch_no,   --分店
                                branch_name = (select branch_name from t_bd_branch_info where branch_no = c.branch_no),           
	                            d.supcust_no as sup_no,    --供应商编号       
	                            {1}   as sup_name ,  --供应商名称	
	                            c.approve_flag as approve_flag    --审批状志   
                            FROM t_pm_sheet_master c,t_bd_supcust_info d 
                            {0}
                           ";

             StringBuilder otherWhere = new StringBuilder();
             // These fixed conditions limit rows to PO transactions joined to their supplier row,
             // with approve_flag '1' and order_status other than 2 and 3, so processed and
             // terminated orders are left out.
             otherWhere.Append(@" AND (c.trans_no = 'PO') and   			
                                    ( c.supcust_no = d.supcust_no )and    			
                                    ( c.approve_flag = '1') and c.order_status not in ('2','3')
                                    --and (convert(char(10),c.valid_date,120) <=  convert(char(10),getdate(),120))
                            ");
             // The date range applies to valid_date, the delivery deadline, not to the order date.
             if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
             {
                 otherWhere.Append("  AND c.valid_date >= @beginDate");
             }

             if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
             {
                 otherWhere.Append(" AND c.valid_date <= @endDate ");
             }

             if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
             {
                 otherWhere.Append(" AND c.supcust_no LIKE @supcust_no");
             }
             if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
             {
                 otherWhere.Append(" AND c.sheet_no like @sheet_no");
             }
             if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
             {
                 otherWhere.Append(" AND c.branch_no like @branch_no");
             }
             // grantBranchs is placed straight into an IN list, so it has to come back already
             // formatted as a comma-separated list of quoted values.
             string grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
             // Operator "1001" skips the branch restriction; any other operator sees only rows
             // whose first four branch characters are in the granted list.
             if (currentOperId != "1001")
             {
                 if (!string.IsNullOrEmpty(grantBranchs))
                 {
                     otherWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranchs + ")");
                 }
                 else
                 {
                     // With no granted branches, 1=2 makes the query return no rows instead of
                     // every branch.
                     otherWhere.Append(" AND 1=2");
                 }
             }
             // otherWhere always holds the fixed filter, so the clause always starts with WHERE
             // 1=1, which lets each added condition begin with AND.
             string where = otherWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", otherWhere.ToString()) : "";
             // Either the real supplier name column or the literal '****' is put in place of {1},
             // so the sup_name column is always present.
             string sqlStr = string.Format(strSql, where, canVisbileSupplier ? "d.sup_name" : "'****'");
             return sqlStr;
        }

         protected override string GetSumSqlString()
         {
             return string.Empty;
         }

         protected override string GetDefaultSort()
         {
             return "sheet_no asc";
         }

         /// <summary>
         /// Each parameter here matches a clause that GetSqlString adds under the same check, so a
         /// condition that is present and non-blank yields both the clause and its value.
         /// </summary>
         protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
         {
             List<SqlParameter> paraValues = new List<SqlParameter>();
             if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
             {
                 var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                 DateTime fromDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                 if (beginDate != null)
                 {
                     fromDateTime = beginDate.Value;
                 }
                 paraValues.Add(new SqlParameter("@beginDate", fromDateTime));
             }
             if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
             {
                 var endDate = conditions["endDate"].ToObject<DateTime?>();
                 DateTime toDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                 if (endDate != null)
                 {
                     DateTime endDateTime = endDate.Value;
                     // The end bound becomes 23:59:59 of the given day, and no caller time
                     // replaces it, unlike the order status report.
                     toDateTime = endDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                 }
                 paraValues.Add(new SqlParameter("@endDate", toDateTime));
             }
             if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
             }
             if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
             }
             if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
             }
             return paraValues;
         }

         /// <summary>
         /// 判断操作员是否有权限交易进货订单
         /// </summary>
         public virtual bool HasPoGrant(string operId, string tradeType)
         {
             // Returns true exactly when GetOperationRight for code "2201", this operator and
             // trade type gives back null.
             return GrantSrv.GetOperationRight("2201", operId, tradeType) == null;
         }
    }
}
