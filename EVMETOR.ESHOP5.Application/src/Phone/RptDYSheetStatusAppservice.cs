/*
 * Lists approved transfer documents for the in-transit report. Rows with trans_no 'DY' come from
 * t_pm_sheet_master and rows with 'AP' from t_im_sheet_master; UNION combines them into a derived
 * table aa. Each half maps its own columns so that aa.branch_no is, in both halves, the column the
 * sending-branch filter tests. GetSqlString puts per-half filters in slots {0} and {1} and the
 * branch-access rule on aa in slot {2}. GetParams supplies the placeholder values using matching
 * tests.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    /// 调拨单在途明细APP
    /// </summary>
    public class RptDYSheetStatusAppservice : BasePhoneReportAppService<RptDYSheetStatusDTO>
    {
        /// <summary>
        /// 拼接sql
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前机构no</param>
        /// <param name="currentBranchTradeType">当前机构经营类型</param>
        /// <param name="isAreaLogin">是否大区登录</param>
        /// <param name="currentAreaNo">当前大区编号</param>
        /// <returns>sql语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            
                 // The DY half swaps the pair: aa.branch_no gets a.d_branch_no and aa.d_branch_no
                 // gets a.branch_no, while the AP half keeps them. In both halves the branch label
                 // therefore comes from aa.d_branch_no and dbranch from aa.branch_no. trans_no
                 // stays in aa because the head-office rule filters on it, which also keeps DY and
                 // AP rows from merging under UNION. A null in_flag shows as '0'.
                 string sql = @" 
select branch ,dbranch,sheet_no,order_status,in_flag,branch_no,d_branch_no
                            from (SELECT ('['+a.branch_no+']'+dbo.fn_get_branch_name(a.branch_no))as branch,   
                                 ('['+a.d_branch_no+']'+dbo.fn_get_branch_name(a.d_branch_no))as dbranch,         
                                a.sheet_no,   
                                a.order_status,
                                a.trans_no,
                                a.d_branch_no as branch_no,
                                a.branch_no as d_branch_no,
                                ISNULL(a.in_flag,'0') as in_flag
                            FROM t_pm_sheet_master a
                             {0}  
                            union
                            SELECT ('['+a.d_branch_no+']'+dbo.fn_get_branch_name(a.d_branch_no))as branch, 
                                ('['+a.branch_no+']'+dbo.fn_get_branch_name(a.branch_no))as dbranch,  
                                 a.sheet_no,   
                                a.order_status,
                                a.trans_no,
                                a.branch_no,
                                a.d_branch_no,
                                ISNULL(a.in_flag,'0') as in_flag
                            FROM t_im_sheet_master a
                            {1} )aa
                     {2}";
           
            // sqlWhere1 filters the DY half, sqlWhere2 the AP half, and sqlWhere3 the derived
            // table aa.
            StringBuilder sqlWhere1 = new StringBuilder();
            StringBuilder sqlWhere2 = new StringBuilder();
            StringBuilder sqlWhere3 = new StringBuilder();

            // Only sheets with approve_flag '1' are listed in either half.
            sqlWhere1.Append(" AND a.trans_no = 'DY'");
            sqlWhere1.Append(" AND a.approve_flag = '1'");

            sqlWhere2.Append(" AND a.trans_no = 'AP'");
            sqlWhere2.Append(" AND a.approve_flag = '1'");

            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))  //录单开始日期
            {
                sqlWhere1.Append(" AND a.work_date >= @startDate ");
                sqlWhere2.Append(" AND a.work_date >= @startDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) //录单结束日期
            {
                sqlWhere1.Append(" AND a.work_date <= @endDate ");
                sqlWhere2.Append(" AND a.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("sendBranch") && !string.IsNullOrEmpty(conditions["sendBranch"].ToObject<string>().Trim())) //调出机构
            {
                // sendBranch is compared with d_branch_no in the DY half and branch_no in the AP
                // half; both of these end up as aa.branch_no.
                sqlWhere1.Append(" AND a.d_branch_no LIKE @sendBranch");
                sqlWhere2.Append(" AND a.branch_no LIKE @sendBranch");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())) //调拨单号
            {
                sqlWhere1.Append(" AND a.sheet_no LIKE @sheet_no");
                sqlWhere2.Append(" AND a.sheet_no LIKE @sheet_no");
            }

            // The status condition is added only when the value is non-blank and converts to an
            // int of 0 or more. A value such as -1 therefore lists every status.
            if (conditions.ContainsKey("sendOrderStatus") && !string.IsNullOrEmpty(conditions["sendOrderStatus"].ToObject<string>().Trim()) && conditions["sendOrderStatus"].ToObject<int>() >= 0) // 调出单状态
            {
                sqlWhere1.Append(" AND a.order_status = @sendOrderStatus");
                sqlWhere2.Append(" AND a.order_status = @sendOrderStatus");
            }

            //机构权限
            string branchList = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling each single quote keeps the branch number inside the quoted literals built
            // below, e.g. a'b becomes a''b.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // With operator "1001", sqlWhere3 stays empty and no outer WHERE is written. The area
            // login test comes first, so an area login with branch "0000" gets the area rule, not
            // the head-office one.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)    //大区
                {
                    // An empty branchList becomes '' so that both IN lists remain valid SQL.
                    string areaBranchList = string.IsNullOrEmpty(branchList) ? "''" : branchList;
                    sqlWhere3.Append(" AND ( left(aa.branch_no,4) IN(" + areaBranchList + ")  or  left(aa.d_branch_no,4) in (" + areaBranchList + ") )");
                }
                else if (currentBranchNo == "0000")    //总部
                {
                    // Head office rule: a DY row passes when aa.branch_no does not belong to a
                    // branch whose branch_header is other than '0000'. An AP row must pass that
                    // test on both aa.branch_no and aa.d_branch_no.
                    sqlWhere3.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) ))  ");
                }
                else if (this.IsBranchHeader(currentBranchNo))   //加盟商
                {
                    // A header branch sees rows where either side is a branch it heads, or is
                    // itself with trade_type '1'.
                    sqlWhere3.Append(" and ((left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                }
                else
                {
                    // Any other branch sees rows where either side starts with its own number.
                    sqlWhere3.Append(" and ( left(aa.d_branch_no,4) = '" + safeBranchNo + "' or  left(aa.branch_no,4) = '" + safeBranchNo + "' ) ");
                }   
            }

            //组成sql
            string sqlWhere1Str = sqlWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere1.ToString()) : "";
            string sqlWhere2Str = sqlWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere2.ToString()) : "";
            // sqlWhere3 is empty for operator "1001", so slot {2} receives an empty string. The
            // other two builders always hold the type and approval tests.
            string sqlWhere3Str = sqlWhere3.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere3.ToString()) : "";
            // The slots are filled in order: DY WHERE, AP WHERE, outer WHERE on aa.
            string sqlStr = string.Format(sql, sqlWhere1Str, sqlWhere2Str, sqlWhere3Str);
            return sqlStr;
        }

        #region 填字段
        /// <summary>
        /// 获取排序
        /// </summary>
        /// <returns>排序</returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the branch label column of the outer SELECT.
            return "branch";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>参数</returns>
        [Throw(ExceptionMessage = "调拨单在途明细APP获取参数异常！")]
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim())) // 起始日期
            {
                // Falls back to 1900-01-01 if the value converts to null.
                DateTime? tmpDate = conditions["startDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmpDate.HasValue)
                {
                    beginDate = tmpDate.Value;
                }

                parameters.Add(new SqlParameter("@startDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) // 结束日期
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpDate != null)
                {
                    DateTime tmp = (DateTime)tmpDate;
                    // 23:59:59 is added to every sent value. 2020-03-05 becomes 2020-03-05
                    // 23:59:59, and 2020-03-05 10:00 becomes 2020-03-06 09:59:59.
                    endDate = tmp.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("sendBranch") && !string.IsNullOrEmpty(conditions["sendBranch"].ToObject<string>().Trim())) // 调出机构
            {
                // The % makes the sending-branch comparison a prefix match.
                parameters.Add(new SqlParameter("@sendBranch", conditions["sendBranch"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())) // 调拨单号
            {
                // Sheet numbers are matched by prefix as well, e.g. a partial number finds every
                // sheet that starts with it.
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sendOrderStatus") && !string.IsNullOrEmpty(conditions["sendOrderStatus"].ToObject<string>().Trim())) // 调出单状态
            {
                // The value is sent as the trimmed string. GetSqlString additionally requires it
                // to convert to an int of 0 or more before it writes @sendOrderStatus.
                parameters.Add(new SqlParameter("@sendOrderStatus", conditions["sendOrderStatus"].ToObject<string>().Trim()));
            }
            // The list is empty when no filter was sent.
            return parameters;
        }
        #endregion
    }
}
