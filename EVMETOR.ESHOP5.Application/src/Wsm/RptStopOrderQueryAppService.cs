/*
 * Builds the stop-order report. GetSqlString assembles a query over sheet masters that are
 * terminated and of transaction type SS, adds optional date, branch, supplier and sheet filters,
 * then narrows the rows to the branches the current operator may see. GetParams supplies values
 * for exactly the placeholders GetSqlString inserts, using the same key tests, so the two methods
 * must be changed together. The remaining overrides give the column to total and the default sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptStopOrderQueryAppService : BaseReportAppService<RptStopOrderQueryDTO>
    {
        #region 产生SQL语句
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Names of the supplier, order maker, operator, confirmer and branch come from
            // correlated subqueries that take the first match. order_status codes 0 to 3 are
            // turned into text labels, and {0} is where the WHERE clause is placed.
            string basequery = @" 
              select  
                 	t_wm_sheet_master.sheet_no, 
                 	t_wm_sheet_master.supcust_no,
                 	sup_name=(select top 1 sup_name from t_bd_supcust_info where supcust_no=t_wm_sheet_master.supcust_no),
                 	t_wm_sheet_master.order_man,   
                 	order_manname=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.order_man), 
                 	t_wm_sheet_master.oper_id,
                 	oper_name=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.oper_id), 
                 	t_wm_sheet_master.confirm_man, 
                 	confirm_manname=(select top 1 oper_name from t_sys_operator where oper_id=t_wm_sheet_master.confirm_man),
                 	t_wm_sheet_master.valid_date, 
                 	t_wm_sheet_master.oper_date, 
                 	t_wm_sheet_master.work_date,   
                 	--t_wm_sheet_master.order_status, 
                 	t_wm_sheet_master.branch_no,    
                 	branch_name=(select top 1 branch_name from t_bd_branch_info where branch_no=t_wm_sheet_master.branch_no),
                 	t_wm_sheet_master.approve_flag, 
                 	--isnull(t_wm_sheet_master.paid_amt,0) as paid_amt,
                 	isnull(t_wm_sheet_master.sheet_amt,0 ) as sheet_amt, 
                     (case t_wm_sheet_master.order_status when '0' then '未出货' when '1' then '部分出货' when '2' then '已完成' when '3' then '已终止' end) as order_status,  
                 	t_wm_sheet_master.memo 
                 from  t_wm_sheet_master 
            {0}";


            StringBuilder sbWhere = new StringBuilder();

            // These two fixed conditions mean the filter text is never empty, so the query always
            // gets a WHERE clause. Because only status 3 passes, every row shows the label for
            // that status.
            sbWhere.Append(" AND t_wm_sheet_master.order_status = '3'");
            sbWhere.Append(" AND t_wm_sheet_master.trans_no = 'SS'");

            // Each optional filter appends a placeholder only if the matching key is present and
            // non-blank; GetParams applies the same test, so each placeholder gets a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.sheet_no like @sheet_no");
            }

            // branchNos is spliced into the SQL text as it stands, so it must already be in
            // literal form: a single value where it is compared with =, and a list where it sits
            // inside IN(...).
            var branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 skips branch scoping entirely and sees sheets of every branch.
            if (currentOperId != "1001")
            {
                // For a branch login other than 0000, having no granted branches adds the
                // always-false 1=2, which returns no rows; otherwise sheets are matched on the
                // first four characters of their branch number.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // A header branch also sees branches whose branch_header equals the
                        // granted value, plus that branch itself when its trade_type is 1; any
                        // other branch sees only its own four-character prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branchNos);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branchNos + ")");
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            // The filter text always begins with AND, so WHERE 1=1 gives it something to attach
            // to.
            string sqlConditionString = sbWhere.Length > 0 ? String.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string queryStringWithCondition = String.Format(basequery, sqlConditionString);
            return queryStringWithCondition;
        }
        /// <summary>
        /// Only the sheet amount is totalled, matching the sheet_amt property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sheet_amt) AS sheet_amt";

        }
        /// <summary>
        /// 报表按单号排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return @"sheet_no asc";
        }
        #endregion

        #region 查询参数
        /// <summary>
        /// 获取SQL语句的参数
        /// 格式:
        /// var param = new SqlParameter("@CategoryName", CategoryName);
        /// return new List<SqlParameter>(){param};
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Date handling matches the other reports: beginDate passes through unchanged, and
            // endDate runs to 23:59:59 of its day unless it is today or later and a time is
            // supplied.
            List<SqlParameter> sqlparams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (begintime != null)
                {
                    searchdate = begintime.Value;
                }
                sqlparams.Add(new SqlParameter("@beginDate", searchdate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endtime = conditions["endDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endtime != null)
                {
                    if (System.DateTime.Compare(endtime.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        searchdate = time.Value;
                    }
                    else
                    {
                        searchdate = endtime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlparams.Add(new SqlParameter("@endDate", searchdate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns each code into a prefix match for the LIKE tests in
                // GetSqlString; for example, 01 matches 0101 and 0102.
                sqlparams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlparams;
        }
        #endregion
    }
}
