/*
 * Builds the SQL text and its parameters for a sales summary report read from the daily summary
 * table t_da_jxc_daysum over a date range. GetSqlString picks one of three query shapes from
 * show_type. It then fills their {0} slot with extra AND clauses: a branch prefix filter, the
 * operator's branch scope, and brand or category data rights. GetParams turns the same conditions
 * dictionary into the @beginDate, @endDate and @branch_no parameters those queries use. A
 * non-empty branch_no therefore yields both the LIKE clause here and its matching parameter there.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 按月销售统计
    /// </summary>
    public partial class MMRptMonthSaleSumAppservice : BasePhoneReportAppService<MRptMonthSaleSumDTO>
    {
        #region 实现基类抽象方法

        /// <summary>
        /// 组装sql
        /// </summary>
        /// <param name="conditions">查询字段</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前操作员门店</param>
        /// <param name="currentBranchTradeType">当前操作员门店的业态</param>
        /// <returns>SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // Stays empty when show_type is missing, blank or not one of the three known values.
            // string.Format on an empty format string then returns an empty string, so the method
            // returns "" in those cases.
            string strSql = "";
            // Collects filter fragments that each begin with " AND", because they are spliced
            // after the existing WHERE conditions through the {0} placeholder.
            StringBuilder strWhere = new StringBuilder();

            if (conditions.ContainsKey("show_type") && !string.IsNullOrEmpty(conditions["show_type"].ToObject<string>().Trim()))
            {
                switch (conditions["show_type"].ToObject<string>().Trim())
                {
                    case "show_list":
                        // Per-branch rows, highest sales first. sale_amt is net of returns.
                        // profit_amt subtracts net quantity times cost_price from net sales.
                        // avg_rate divides avg_profit_amt by net sales, and the CASE returns 0
                        // when net sales sum to 0 to avoid dividing by zero.
                        strSql = @"
                        SELECT a.branch_no,C.branch_name,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as sale_cnt,
                                sum(A.so_amt + pos_amt - pos_ret_amt ) as sale_amt,
                                isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                            isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,
                                (ISNULL(SUM(A.so_amt + A.pos_amt - A.pos_ret_amt),0)- ISNULL(SUM((A.so_qty+A.pos_qty-A.pos_ret_qty+A.pos_send_qty)*cost_price),0)) as profit_amt,
                                CASE ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt), 0) WHEN 0 THEN 0  ELSE 
                                isnull(sum(A.avg_profit_amt),0)/ISNULL(SUM(A.so_amt + pos_amt - pos_ret_amt), 0)  END AS avg_rate
                        FROM t_da_jxc_daysum A 
                        INNER join t_bd_branch_info C on (A.oper_date >= @beginDate and A.oper_date <= @endDate) and a.branch_no = C.branch_no  
                        INNER join t_bd_item_info B on B.item_no = a.item_no 
                        WHERE not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )  
	                        and (A.oper_date >= @beginDate and A.oper_date <= @endDate) {0}
                        GROUP BY A.branch_no,C.branch_name Order by sale_amt desc ";
                        break;

                    case "show_trend":
                        // One row per operation date, newest first, with the same sales, quantity
                        // and profit formulas as the branch list.
                        strSql = @"
                                SELECT a.oper_date,SUM(A.so_amt + pos_amt - pos_ret_amt) as sale_amt,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as sale_cnt,
                                (ISNULL(SUM(A.so_amt + A.pos_amt - A.pos_ret_amt),0)- ISNULL(SUM((A.so_qty+A.pos_qty-A.pos_ret_qty+A.pos_send_qty)*cost_price),0)) as profit_amt
                                FROM t_da_jxc_daysum A 
                                INNER join t_bd_branch_info C on (A.oper_date >= @beginDate and A.oper_date <= @endDate) and a.branch_no = C.branch_no  
                                INNER join t_bd_item_info B on B.item_no = a.item_no
                                WHERE not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )  
	                                and (A.oper_date >= @beginDate and A.oper_date <= @endDate) {0}
                                GROUP BY a.oper_date Order by a.oper_date desc ";
                        break;
                    // Produces a single aggregate row with no GROUP BY, using the same formulas as
                    // the trend query.
                    case "show_sum":
                        // 合计
                        strSql = @"
                                SELECT SUM(A.so_amt + pos_amt - pos_ret_amt) as sale_amt,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as sale_cnt,
                                (ISNULL(SUM(A.so_amt + A.pos_amt - A.pos_ret_amt),0)- ISNULL(SUM((A.so_qty+A.pos_qty-A.pos_ret_qty+A.pos_send_qty)*cost_price),0)) as profit_amt
                                FROM t_da_jxc_daysum A 
                                INNER join t_bd_branch_info C on (A.oper_date >= @beginDate and A.oper_date <= @endDate) and a.branch_no = C.branch_no  
                                INNER join t_bd_item_info B on B.item_no = a.item_no 									                                
                                WHERE not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )  
	                                and (A.oper_date >= @beginDate and A.oper_date <= @endDate) {0}";
                        break;
                }
            }

            //门店代码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares only the first four characters of branch_no. The parameter built in
                // GetParams appends "%", so a value of "01" matches any branch whose first four
                // characters start with "01".
                strWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }

            //由于是否区域总部登陆的修改,这里也加上了核对
            string grantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // For operator id 1001, none of the branch-scope clauses below are added. Every other
            // operator is scoped by currentBranchNo and the grant string from GetGrantBranch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")    // 连锁分部或者加盟商
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        // A branch header sees the branches whose branch_header equals the grant
                        // string, plus the branch itself when its trade_type is '1'. A non-header
                        // sees only its own four-character prefix. The grant string is
                        // concatenated directly into the SQL text.
                        if (IsBranchHeader(currentBranchNo))    //是分部
                        {
                            strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchStr
                            + " or (trade_type = '1' and branch_no =" + grantBranchStr + ") )");
                        }
                        else    // 单门店
                        {
                            strWhere.Append(" AND left(a.branch_no,4)=" + grantBranchStr);
                        }
                    }
                    else
                    {
                        // A condition that is never true, so the query returns no rows when the
                        // operator has no granted branches.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)  //连锁总部区域总部
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        // For an area login at 0000, the filter is limited to the granted branch
                        // list and excludes branches whose trade_type is '1'.
                        strWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranchStr + ")");
                        //不要联合体门店首单
                        strWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")  //总部
                {
                    if (!string.IsNullOrEmpty(grantBranchStr))
                    {
                        // For plain 0000 logins, the grant string is only checked for emptiness.
                        // Rows are kept unless the branch has a non-0000 branch_header or
                        // trade_type '1'.
                        strWhere.Append(@" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            bool IsProjectRole = base.IsProjectRole(currentOperId);

            DataRightType DataRightType = 0;
            string DataRightIds;

            bool getPriceAuthority = UsePriceDataAuthorization();

            // Called unconditionally. The out values are only consulted when price authorization
            // is enabled or the operator has a project role.
            bool hasGrant = CheckDataGrant(currentOperId, out DataRightType, out DataRightIds);
            //获取操作员权限
            if (getPriceAuthority || IsProjectRole)
            {
                if (hasGrant)
                {
                    //品牌数据权限
                    if (DataRightType == DataRightType.Brands)
                    {
                        string brandIDsChar2and1 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the system value brand_one_level_6bit set to "1", brands must match
                        // the granted ids exactly. Otherwise a brand passes when its first two or
                        // first one characters match any granted id.
                        if (brandIDsChar2and1 == "1")
                        {
                            strWhere.AppendFormat(" AND (B.item_brand IN({0})) ", DataRightIds);
                        }
                        else
                        {
                            // The same id list fills both IN lists, because {0} appears twice in
                            // the format string.
                            strWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", DataRightIds);
                        }
                    }
                    else if (DataRightType == DataRightType.Categorys)
                    {
                        //品类数据权限,商品管理类别
                        strWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", DataRightIds);
                    }
                }
                else
                {
                    //权限为空的处理
                    strWhere.Append(" AND 1=2");
                }
            }

            // Replaces the single {0} slot with all accumulated AND clauses. An empty builder
            // leaves only the date filter in place.
            string temSql = string.Format(strSql, strWhere);

            return temSql;
        }

        /// <summary>
        /// 得到传入参数
        /// </summary>
        /// <returns>参数字段</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? today = DateTime.Now;
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // A key that is absent or blank adds no @beginDate parameter at all.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used when the token is present but converts to a null DateTime.
                DateTime tempDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempDate.HasValue)
                {
                    tempDate2 = tempDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", tempDate2.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["endDate"].ToObject<DateTime?>();
                // Used when the end token converts to null, so the range is open up to year 9999.
                DateTime tempDate2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempDate.HasValue)
                {
                    // An end date at or after the current moment is clamped to now.
                    if (DateTime.Compare(tempDate.Value, DateTime.Now) >= 0 && today.HasValue)
                    {
                        tempDate2 = today.Value;
                    }
                    else
                    {
                        // A date with no time part is moved to 23:59:59 of the same day. One with
                        // a time part is kept as given.
                        if (tempDate.Value.TimeOfDay.Ticks > 0)
                        {
                            tempDate2 = tempDate.Value;
                        }
                        else
                        {
                            tempDate2 = tempDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                // Only the yyyy-MM-dd part is sent, as a 10-character varchar. Whatever time was
                // chosen above does not reach the query.
                sqlParams.Add(new SqlParameter("@endDate", tempDate2.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch code gets a trailing "%" for the LIKE in GetSqlString. The
                // size of 8 limits the string that is sent.
                sqlParams.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")) { SqlDbType = SqlDbType.VarChar, Size = 8 });          
            }           
            // The list may be empty when none of the three keys carry values.
            return sqlParams;
        }

        #endregion
    }
}
