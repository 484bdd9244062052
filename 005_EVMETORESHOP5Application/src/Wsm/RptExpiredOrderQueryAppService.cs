using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Expired order report: approved SS sheets that are neither finished nor terminated, filtered
    /// by valid date and by the user's branch rights.
    /// </summary>
    public class RptExpiredOrderQueryAppService : BaseReportAppService<RptExpiredOrderQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                               string currentBranchNo, string currentBranchTradeType,
                                               bool isAreaLogin, string currentAreaNo)
        {
            // Dates are cut to the day with style 111 before DATEDIFF, so DATE_NUM counts whole
            // days since VALID_DATE. Example: valid the 1st and today the 5th gives 4.
            const string sql = @" 
              SELECT T_WM_SHEET_MASTER.TRANS_NO,
                     T_WM_SHEET_MASTER.SHEET_NO AS SHEET_NO, 
                     T_WM_SHEET_MASTER.ORDER_MAN AS ORDER_MAN, 
                     T_WM_SHEET_MASTER.OPER_ID AS OPER_ID, 
                     CONVERT(DATETIME, CONVERT(CHAR(10),T_WM_SHEET_MASTER.VALID_DATE, 111)) AS VALID_DATE,   
                     T_WM_SHEET_MASTER.OPER_DATE AS OPER_DATE, 
                     (CASE T_WM_SHEET_MASTER.ORDER_STATUS WHEN 0 THEN '未出货' WHEN 1 THEN '部分出货' WHEN 2 THEN '已完成' ELSE '已终止' END ) AS ORDER_STATUS, 
                     T_WM_SHEET_MASTER.BRANCH_NO AS BRANCH_NO,
                     BRANCH_NAME = (SELECT BRANCH_NAME FROM T_BD_BRANCH_INFO WHERE T_BD_BRANCH_INFO.BRANCH_NO = T_WM_SHEET_MASTER.BRANCH_NO),
                     T_BD_SUPCUST_INFO.SUP_NAME AS SUP_NAME ,
                     T_WM_SHEET_MASTER.APPROVE_FLAG AS APPROVE_FLAG,  
                     T_WM_SHEET_MASTER.SHEET_AMT AS SHEET_AMT,  
                     DATEDIFF(DD,CONVERT(DATETIME, CONVERT(CHAR(10),T_WM_SHEET_MASTER.VALID_DATE, 111)),
                     CONVERT(DATETIME, CONVERT(CHAR(10),GETDATE(), 111))) AS DATE_NUM, 
                     T_WM_SHEET_MASTER.SUPCUST_NO AS SUPCUST_NO  
                 FROM T_WM_SHEET_MASTER, 
                     T_BD_SUPCUST_INFO
            {0}";

            // Every condition starts with " AND", because the final WHERE is "1=1" followed by
            // this text.
            var whereClause = new StringBuilder();
            // The comma join in FROM relies on the SUPCUST_NO equality below, and an order without
            // a matching customer row is dropped.
            whereClause.Append(" AND T_WM_SHEET_MASTER.TRANS_NO='SS'");
            whereClause.Append(" AND T_WM_SHEET_MASTER.SUPCUST_NO = T_BD_SUPCUST_INFO.SUPCUST_NO");
            whereClause.Append(" AND T_WM_SHEET_MASTER.APPROVE_FLAG = '1'");
            whereClause.Append(" AND NOT (T_WM_SHEET_MASTER.ORDER_STATUS='2')");

            whereClause.Append(" AND not (t_wm_sheet_master.order_status = '3')");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range is applied to VALID_DATE. GetParams must add @beginDate and
                // @endDate under the same conditions as here, or the query references undeclared
                // parameters.
                whereClause.Append(" AND T_WM_SHEET_MASTER.VALID_DATE >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND T_WM_SHEET_MASTER.VALID_DATE <= @endDate ");
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND T_WM_SHEET_MASTER.BRANCH_NO LIKE @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND T_WM_SHEET_MASTER.SUPCUST_NO LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereClause.Append(" AND T_WM_SHEET_MASTER.SHEET_NO LIKE @sheet_no");
            }


            // Branch rights are skipped entirely for operator "1001". For other users, the result
            // depends on the login branch and on isAreaLogin.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {

                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {

                        if (IsBranchHeader(currentBranchNo))
                        {

                            // grantBranch is concatenated straight into SQL, so its text must
                            // already be a valid SQL value or list. Head-office branches see their
                            // subordinate branches and their own retail branch. Other branches see
                            // only orders whose first four branch characters equal grantBranch.
                            whereClause.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereClause.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }

                    }
                    else
                    {
                        // With no granted branch, 1=2 returns no rows rather than all rows.
                        whereClause.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)  //SGROUP-4443
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In an area login at branch 0000, grantBranch is used as an IN list, and
                        // retail branches with trade_type 1 are excluded.
                        whereClause.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        whereClause.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); //零售店不能查
                    }
                    else
                        whereClause.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000") //SGROUP-4443
                {
                    //加盟链对门店导购查询
                    if (!string.IsNullOrEmpty(grantBranch))
                    {                         
                        // Branch 0000 without an area login excludes branches under another header
                        // and retail branches. grantBranch only decides whether any rows are
                        // shown.
                        whereClause.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        //SGROUP-13740 可查看总公司权限下的加盟店导购员所制作的零售订单
                    }
                    else
                        whereClause.Append(" AND 1=2");
                }
  
            }

            // whereClause is never empty here, because the fixed conditions are always appended.
            var whereClauseStr = whereClause.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereClause.ToString()) : "";
            var sqlString = string.Format(sql, whereClauseStr);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            return @"SUM(sheet_amt) AS sheet_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sheet_no asc";
        }

        /// <summary>
        /// Each parameter must be added under exactly the same condition as its clause in
        /// GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var pars = new List<SqlParameter>();


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginstDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begintDate != null) beginstDate = (DateTime)begintDate;
                pars.Add(new SqlParameter("@beginDate", beginstDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endsDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later uses the caller's time. An earlier one is
                    // extended to 23:59:59 of that day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        endsDate = (DateTime)time;
                    else
                        endsDate = ((DateTime)endDate).AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
                pars.Add(new SqlParameter("@endDate", endsDate));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // sheet_no is a LIKE prefix match, so "SS01" matches every sheet starting with it.
                pars.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return pars;
        }
    }
    public class RptExpiredOrderQueryDTO : BaseReportDTO
    {
        public string sheet_no { set; get; }
        public string supcust_no { set; get; }
        public string SUP_NAME { set; get; }
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? valid_date { set; get; }
        public Nullable<int> DATE_NUM { set; get; }
        public string ORDER_MAN { set; get; }
        public string OPER_ID { set; get; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? OPER_DATE { set; get; }
        public string ORDER_STATUS { set; get; }
        public decimal? sheet_amt { set; get; }
    }
}
