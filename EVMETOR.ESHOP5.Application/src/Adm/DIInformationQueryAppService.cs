/*
 * Builds the SQL for a report of approved transfer sheets with trans_no 'DO' that are not in
 * status '4', are dated within a recent thirty-day window and have a voucher_no not starting with
 * 'MD'. Each row gives the sheet number, a status label and the sending and receiving branch
 * names. GetSqlString and GetParams read the same four optional filter keys: each key present adds
 * a LIKE clause in one and its matching parameter in the other, so the two methods must stay in
 * step.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public class DIInformationQueryAppService : BaseReportAppService<DIInformationQueryDTO>
    {
        /// <summary>
        /// A key whose value is JSON null gives a null string here, and Trim then throws, so
        /// callers must either omit a filter or send it as a string.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The CASE turns the status codes '0' to '4' into display labels, and a null status
            // counts as '0'. Any other code gives an empty label. The {0} placeholder receives the
            // WHERE text built below.
            string sql = @" 
SELECT  sheet_no ,
        CASE ISNULL(order_status, '0')
          WHEN '4' THEN '全部收货'
          WHEN '3' THEN '部分收货'
          WHEN '2' THEN '全部发货'
          WHEN '1' THEN '部分发货'
          WHEN '0' THEN '待处理'
          ELSE ''
        END AS order_statusName ,
        dbo.fn_get_branch_name(t_im_sheet_master.branch_no) AS outBranchName ,
        dbo.fn_get_branch_name(d_branch_no) AS inBranchName
FROM    t_im_sheet_master
{0}";

            // The fixed clauses make the window relative to the server clock. On a given day the
            // lower bound is midnight thirty days earlier, exclusive, and the upper bound is the
            // current time plus one day.
            StringBuilder sqlWhere = new StringBuilder();
            //这个指标的含义是指 , 对象分店发出的数量, 已经在对象分店收货的数量, 但是还没有在本分店收货的数量。 
            sqlWhere.Append(" AND approve_flag = '1'");
            //这个指标的范围仅包含调出。
            sqlWhere.Append(" AND trans_no='DO'");
            //这个指标的范围就不应该包括完全收货的数量。
            sqlWhere.Append(" AND ISNULL(order_status, '0') <> '4' ");
            //这个指标的范围不应该超出三十天以外的调拨数量。
            sqlWhere.Append(" AND oper_date > CONVERT(VARCHAR(10), DATEADD(day, -30, GETDATE()), 21)");
            //这个指标的范围不应该超出今天以后的调拨数量。
            sqlWhere.Append(" AND oper_date <= DATEADD(day, 1, GETDATE())");
            //这个指标的范围不应该包含门店的调拨数据。
            sqlWhere.Append(" AND left(voucher_no,2)<>'MD' ");

            // This filter compares only the first four characters of the receiving branch,
            // d_branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //这个指标的范围不应该超出本分店的调拨数量。
                sqlWhere.Append(" AND LEFT(d_branch_no, 4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("outBranch_no") && !string.IsNullOrEmpty(conditions["outBranch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND branch_no LIKE @outBranch_no");
            }

            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND ISNULL(order_status, '0') LIKE @order_status");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND sheet_no LIKE @sheet_no");
            }

            // The fixed clauses above mean sqlWhere is never empty here, so a WHERE clause is
            // always added. The 1=1 lets every appended clause begin with AND.
            string whereStr = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";

            string result = string.Format(sql, whereStr);
            return result;
        }

        /// <summary>
        /// No summary query is supplied for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }


        /// <summary>
        /// The default sort is the sheet_no column that the SELECT returns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns each filter into a prefix match. For example, outBranch_no
                // "01" becomes "01%", which matches branch_no "0101" and "0199".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("outBranch_no") && !string.IsNullOrEmpty(conditions["outBranch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@outBranch_no", conditions["outBranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@order_status", conditions["order_status"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }
    }
}
