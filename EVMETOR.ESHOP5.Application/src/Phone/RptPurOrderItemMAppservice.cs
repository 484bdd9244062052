/*
 * Builds an aggregate, one row per item, over approved PO sheets. Each row sums real_qty, real_qty
 * times valid_price, order_qty, and real_qty minus order_qty. GetSqlString fills its single {0}
 * slot with one AND chain that mixes request filters with a branch restriction chosen from
 * operator, branch number and area login. GetParams binds values for the same condition keys under
 * the same non-empty test.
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

namespace EVMETOR.ESHOP5.Application.Phone {
    ///<summary>
    ///采购订单款号数量金额统计
    ///</summary>
    public class RptPurOrderItemMAppservice: BasePhoneReportAppService<RptPurOrderItemMDTO> {
        #region 抽象方法实现

        /// <summary>
        /// The INNER JOINs drop detail lines that have no master or no t_bd_item_info row, and
        /// NOLOCK lets the sheet tables be read without waiting on locks.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            string sql = @"SELECT  bi.item_no ,
                                    bi.item_name ,
                                    SUM(b.real_qty) AS real_qty ,--采购订单数量  
                                    SUM(b.real_qty * b.valid_price) AS sub_amt ,  --采购订单金额
                                    SUM(b.order_qty) AS order_qty ,--已到数量
                                    SUM(b.real_qty - b.order_qty) AS unreal_qty --未到数量
                            FROM    t_pm_sheet_detail b WITH (NOLOCK)
                            INNER JOIN t_pm_sheet_master c WITH (NOLOCK) ON b.sheet_no = c.sheet_no
                            INNER JOIN t_bd_item_info bi ON b.item_no = bi.item_no
                            WHERE   1 = 1
                                    AND c.trans_no = 'PO'
                                    AND c.approve_flag = '1'  
                                    {0}
                            GROUP BY bi.item_no ,
                                    bi.item_name ";

            StringBuilder strWhere = new StringBuilder();

            // This report reads the lower date bound from beginDate, not from startDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.branch_no like @branch_no");
            }
            // isnull turns a NULL supplier into '' so the LIKE still evaluates. GetParams binds
            // @supcust_no without a %, so without wildcards in the value this is an exact match.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND (isnull(c.supcust_no,'') like @supcust_no)");
            }
            // GetParams turns -1 into %, so LIKE then matches every non-NULL status.
            if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.order_status like @order_Status");
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND ( bi.item_no LIKE @search or bi.item_subno LIKE @search or bi.item_name LIKE @search or bi.item_rem LIKE @search ) ");
            }
            // The header text is pasted directly into = and IN comparisons below, so it must
            // already be valid SQL. If it is empty, every branch case adds 1=2 and the report
            // returns no rows.
            string currentBracnchHeader = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//营运主管
            {
                // Operators other than 1001 fall into three cases: a branch other than 0000,
                // branch 0000 with area login, and branch 0000 without it.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(currentBracnchHeader))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch keeps masters whose four-character branch prefix is
                            // under that header, plus the header itself when its trade_type is
                            // '1'.
                            strWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + currentBracnchHeader + " or (trade_type = '1' and branch_no =" + currentBracnchHeader + ") )");
                        }
                        else
                        {

                            strWhere.Append(" AND left(c.branch_no,4)=" + currentBracnchHeader);
                        }
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(currentBracnchHeader))
                    {
                        // At 0000 with area login, the granted prefixes are kept except branches
                        // whose trade_type is '1'.
                        strWhere.Append(" AND left(c.branch_no,4) IN(" + currentBracnchHeader + ")");
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(currentBracnchHeader))
                    {
                        // At plain 0000, a prefix passes unless it is listed under a header other
                        // than 0000 or has trade_type '1'. The header text is only checked for
                        // being non-empty here.
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }

            }

            // string.Format calls ToString on the builder. An empty strWhere leaves only the fixed
            // PO and approval filters.
            string sqlStr = string.Format(sql, strWhere);
            return sqlStr;
        }

        /// <summary>
        /// Adds one parameter for each placeholder that GetSqlString wrote, using the same keys and
        /// the same non-empty test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions) {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) {
                    bDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue) {
                    // A date-only endDate at midnight becomes 23:59:59 of that day, so sheets
                    // dated that day still match. If no date is read, the bound is 9999-01-01.
                    bDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@endDate", bDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                // The appended % makes this a prefix match: 01 matches 0101 and 010105.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())) {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim())) {
                // -1 becomes % so any status matches; any other value is compared as given.
                sqlParams.Add(new SqlParameter("@order_Status", conditions["order_Status"].ToObject<string>().Trim().Equals("-1")?"%" : conditions["order_Status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim())) {
                sqlParams.Add(new SqlParameter("@search", conditions["search"].ToObject<string>().Trim() + "%"));
            }
           
            return sqlParams;
        }

        protected override string GetDefaultSort() {
            // Uses the bi alias from the inner query, unlike the bare item_no of the DY report.
            return "bi.item_no";
        }

        #endregion
    }
}
