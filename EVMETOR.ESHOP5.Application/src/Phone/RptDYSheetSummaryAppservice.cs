/*
 * Builds the SQL text and parameters for a report of sheet detail lines. The report merges DY
 * lines from t_pm_sheet_detail/master with AP lines from t_im_sheet_detail/master into one derived
 * table. GetSqlString fills three WHERE slots: one for each UNION half, built from the request
 * conditions, and an outer one that limits rows by the current operator's branch. GetParams must
 * bind a parameter for exactly the condition keys that GetSqlString turned into @ placeholders,
 * and both use the same non-empty test for that. RptDySheetSummaryDTO carries one row of
 * quantities per detail line.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Evmetor.Payments;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 调拨单明细汇总查询
    /// </summary>
    public class RptDYSheetSummaryAppservice : BasePhoneReportAppService<RptDySheetSummaryDTO>
    {
        #region 抽象方法实现
        /// <summary>
        /// Returns only query text with no values bound. Request values reach the SQL solely
        /// through @ placeholders, while branch numbers are written straight into the outer filter.
        /// Slots {0}, {1} and {2} receive the DY filter, the AP filter and the branch filter, in
        /// that order.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The DY half selects d_branch_no AS branch_no and branch_no AS d_branch_no, the
            // reverse of the AP half. The branch filter below depends on this orientation. UNION ALL
            // keeps rows identical in every column, so equal detail lines each count.
            string sql = @" 
                    select item_no,order_qty,real_qty,num1,item_name,branch_no,d_branch_no,trans_no from(SELECT b.item_no ,  --款号 
                    b.order_qty AS order_qty ,  ---发货数量  
                    b.real_qty AS real_qty , ---要货数量  
                    ISNULL(b.come_num, 0) AS num1 ,  ---收货数量  
                    a.item_name ,--款号名称  
                    c.d_branch_no as branch_no,
                    c.branch_no as d_branch_no,
                    c.trans_no
                    FROM  t_pm_sheet_detail b 
                    LEFT JOIN t_pm_sheet_master c ON b.sheet_no = c.sheet_no
                    LEFT JOIN t_bd_item_info a ON  a.item_no =b.item_no 
                    {0}
                    UNION ALL
                    SELECT  b.item_no ,  --款号 
                    b.order_qty AS order_qty ,  ---发货数量  
                    b.real_qty AS real_qty , ---要货数量  
                    ISNULL(b.num1, 0) AS num1 ,  ---收货数量  
                    a.item_name, --款号名称  
                    c.branch_no,
                    c.d_branch_no ,
                    c.trans_no
                    FROM  t_im_sheet_detail b 
                    LEFT JOIN t_im_sheet_master c ON b.sheet_no = c.sheet_no
                    LEFT JOIN t_bd_item_info a ON  a.item_no =b.item_no 
                    {1})
                    aa
                    {2}";


            // strWhere feeds the DY half, strWhereGL feeds the AP half, and strWhereBra filters
            // the derived table aa outside the UNION.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strWhereGL = new StringBuilder();
            StringBuilder strWhereBra = new StringBuilder();

            // Each half keeps only its own trans_no and requires approve_flag '1'. It also drops
            // order_status '5', while ISNULL keeps rows whose status is NULL, because NULL <> '5'
            // alone would drop them too.
            strWhere.Append(" AND c.trans_no = 'DY'");
            strWhere.Append(" AND ISNULL(c.order_status, '') <> '5'");
            strWhere.Append(" AND c.approve_flag = '1'");//已审核

            strWhereGL.Append(" AND c.trans_no = 'AP'");
            strWhereGL.Append(" AND ISNULL(c.order_status, '') <> '5'");
            strWhereGL.Append(" AND c.approve_flag = '1'");//已审核

            // A key that is present but blank or whitespace adds no clause. GetParams applies the
            // same test, so a placeholder never appears without its parameter.
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.work_date >= @startDate ");
                strWhereGL.Append(" AND c.work_date >= @startDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.work_date <= @endDate ");
                strWhereGL.Append(" AND c.work_date <= @endDate ");
            }

            // The sending branch is d_branch_no on DY masters but branch_no on AP masters, so the
            // same @sendBranch prefix tests a different column in each half.
            if (conditions.ContainsKey("sendBranch") && !string.IsNullOrEmpty(conditions["sendBranch"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.d_branch_no LIKE @sendBranch");
                strWhereGL.Append(" AND c.branch_no LIKE @sendBranch");
            }
            // The item columns come from a LEFT JOIN, so a line with no t_bd_item_info row can
            // match only through b.item_no.
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND (( b.item_no LIKE @search ) or a.item_subno LIKE @search or a.item_name LIKE @search or a.item_rem LIKE @search )  ");
                strWhereGL.Append(" AND (( b.item_no LIKE @search ) or a.item_subno LIKE @search or a.item_name LIKE @search or a.item_rem LIKE @search )  ");

            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.sheet_no LIKE @sheet_no");
                strWhereGL.Append(" AND c.sheet_no LIKE @sheet_no");
            }
            // The header list is read only in the area-login case below. There it is placed inside
            // IN(...) unquoted, so it must already be valid SQL list text.
            string currentBracnchHeader = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubles single quotes so the branch number can sit inside the quoted literals below;
            // a null branch stays null.
            string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");
            // Operator 1001 gets no outer filter and sees every branch. Every other operator falls
            // into exactly one of the three cases below.
            if (currentOperId != "1001")//营运主管
            {
                if (isAreaLogin)
                {
                    // Because the DY half swapped its columns, aa.branch_no on DY rows and
                    // aa.d_branch_no on AP rows both hold the master's d_branch_no. Only the first
                    // four characters of that value are compared with the granted headers.
                    strWhereBra.Append(" AND ((trans_no='DY' and left(aa.branch_no,4) IN(" + currentBracnchHeader + ")) or (trans_no='AP' and left(aa.d_branch_no,4) in (" + currentBracnchHeader + ")))");
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch 0000 keeps rows whose four-character prefix is not a branch listed
                    // with a header other than 0000. Branches under other headers are dropped, and
                    // prefixes missing from t_bd_branch_info still pass.
                    strWhereBra.Append("  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' )))  ");
                }
                else
                {
                    // A header branch sees every branch whose branch_header is itself, plus itself
                    // when its trade_type is '1'. Any other branch sees only its exact
                    // four-character prefix.
                    if (IsBranchHeader(currentBranchNo))
                    {
                        strWhereBra.Append(" and ((trans_no='DY' and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (trans_no='AP' and left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                    }
                    else
                    {
                        // For example, branch 0101 keeps a DY row whose master d_branch_no is
                        // 010105, because left(...,4) yields 0101.
                        strWhereBra.Append(" and ((trans_no='DY' and left(aa.branch_no,4) = '" + safeBranchNo + "') or (trans_no='AP' and left(aa.d_branch_no,4) = '" + safeBranchNo + "')) ");
                    }
                }

            }

            // WHERE 1=1 lets every collected clause start with AND. The two half filters always
            // have content, so only strBra can come out empty; that happens for operator 1001 and
            // leaves the outer query unfiltered.
            string strComm = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            string strFranCommGL = strWhereGL.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhereGL.ToString()) : "";
            string strBra = strWhereBra.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhereBra.ToString()) : "";

            // The argument order must match the slots. Swapping the first two would apply the DY
            // filter, including trans_no = 'DY', to the AP half and return no AP rows.
            string sqlStr = string.Format(sql, strComm, strFranCommGL, strBra);
            return sqlStr;
        }

        /// <summary>
        /// item_no is a column of the outer select, so it carries no table alias.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Adds one parameter for each condition that GetSqlString turned into a placeholder. A
        /// placeholder left without a parameter makes SQL Server reject the query with an
        /// undeclared variable.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("startDate") && !string.IsNullOrEmpty(conditions["startDate"].ToObject<string>().Trim()))
            {
                // If the token converts to a null DateTime, the lower bound falls back to
                // 1900-01-01, which leaves the range open at the bottom.
                DateTime? startDate = conditions["startDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (startDate.HasValue)
                {
                    beginDate = startDate.Value;
                }
                sqlParams.Add(new SqlParameter("@startDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // Moves the bound to the last second of the given day. A date-only endDate at
                    // midnight becomes 23:59:59 of that day, so sheets dated that day still match.
                    // If no date is read, the bound is 9999-01-01.
                    bDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@endDate", bDate));
            }
            if (conditions.ContainsKey("sendBranch") && !string.IsNullOrEmpty(conditions["sendBranch"].ToObject<string>().Trim()))
            {
                // The appended % makes LIKE a prefix match: '01' matches 01, 0101 and 010105. Any
                // % or _ typed by the user keeps its wildcard meaning.
                sqlParams.Add(new SqlParameter("@sendBranch", conditions["sendBranch"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@search", conditions["search"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        #endregion
    }

    /// <summary>
    /// Property names match columns of the outer select. The quantities are nullable because the
    /// columns can be NULL.
    /// </summary>
    public class RptDySheetSummaryDTO : BasePhoneReportDTO
    {
        public String item_no { get; set; }

        public String item_name { get; set; }

        public Nullable<Decimal> order_qty { get; set; }

        public Nullable<Decimal> real_qty { get; set; }

        /// <summary>
        /// Holds come_num on DY rows and num1 on AP rows; both are 0 when the detail value is NULL.
        /// </summary>
        public Nullable<Decimal> num1 { get; set; }
    }
}
