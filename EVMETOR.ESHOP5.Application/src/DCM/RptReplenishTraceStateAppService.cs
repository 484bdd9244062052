/*
 * Builds the SQL for a report that lists approved transfer sheets from two sheet tables and the
 * parameter list to go with it. The two tables are merged by UNION into one derived table, aa,
 * with branch names and readable status labels. Filters go into three WHERE clauses: one for each
 * half of the union and one on aa that limits rows by the operator's branch access. GetSqlString
 * and GetParams test each condition key the same way, so every @name that is added to the query
 * gets a matching SqlParameter. The only exception is isNewsQuery, which uses GETDATE() and needs
 * no parameter.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using EVMETOR.ESHOP5.Common;
    public partial class RptReplenishTraceStateAppService : BaseReportAppService<RptReplenishTraceStateDTO>
    {
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="conditions">参数条件</param>
        /// <param name="currentOperId">操作员Id</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="isAreaLogin">是否区域</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            //门店配送单视图
            //调出--调入
            var strSqlView = @" 
select branch_no ,d_branch_no,branch_name,dbranch_name,work_date,sheet_no,order_status,in_flag,valid_date,trans_no
                            from (SELECT a.branch_no,   
                                 a.d_branch_no,  
                                 dbo.fn_get_branch_name(a.branch_no) as branch_name,
                                 dbo.fn_get_branch_name(a.d_branch_no) as dbranch_name,                 
                                 a.work_date as work_date,
                                 a.sheet_no,   
                               ( case a.order_status when '0' then '待处理' 
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货'                                                     
                                                     when '3' then '已终止' else '' end) as  order_status,
                               ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                                when '3' then '部分收货'
                                                when '4' then '全部收货' else '' end) as in_flag,
                                 a.valid_date,trans_no  
                            FROM t_pm_sheet_master a
                            {0} 
                            union
                            SELECT a.d_branch_no as branch_no, a.branch_no as d_branch_no,    
                                 dbo.fn_get_branch_name(a.d_branch_no) as branch_name,    
                                 dbo.fn_get_branch_name(a.branch_no) as dbranch_name,             
                                 a.work_date as work_date,
                                 a.sheet_no,   
                               ( case a.order_status when '0' then '待处理' 
                                                     when '1' then '部分发货'
                                                     when '2' then '全部发货'                                                     
                                                     when '3' then '终止' else '' end) as  order_status,
                               ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                                when '3' then '部分收货'
                                                when '4' then '全部收货' else '' end) as in_flag,
                                 a.work_date+30 as valid_date,trans_no    
                            FROM t_im_sheet_master a
                            {1} )aa
                     {2}";//更改界面配送流向

            // whereSql filters the t_pm_sheet_master half ({0}), whereSql2 filters the
            // t_im_sheet_master half ({1}), and whereSql3 filters the merged aa rows ({2}). In the
            // second half, branch_no and d_branch_no are swapped, so both halves report rows in
            // the same direction. UNION rather than UNION ALL also drops rows that are identical
            // across the halves.
            StringBuilder whereSql = new StringBuilder(); //调出
            StringBuilder whereSql2 = new StringBuilder();
            StringBuilder whereSql3 = new StringBuilder();

            // These fixed filters keep only approved 'DY' sheets from the first table and approved
            // 'AP' sheets from the second. Because of them, whereSql and whereSql2 are never
            // empty.
            whereSql.Append(" AND a.trans_no = 'DY'");
            whereSql.Append(" AND a.approve_flag = '1'");
            whereSql2.Append(" AND a.trans_no = 'AP'");
            whereSql2.Append(" AND a.approve_flag = '1'");

            // A condition counts only when its key is present and its trimmed string value is not
            // empty. GetParams repeats the same test, so @beginDate is declared only when this
            // fragment is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.work_date >= @beginDate ");
                whereSql2.Append(" AND a.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.work_date <= @endDate ");
                whereSql2.Append(" AND a.work_date <= @endDate ");
            }
            // The columns are crossed on purpose. In the first table the output d_branch_no comes
            // from a.d_branch_no, while in the second it comes from a.branch_no. As a result,
            // branch_no_from always filters the output d_branch_no, and branch_no_to always
            // filters the output branch_no.
            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.d_branch_no LIKE @branch_no_from");
                whereSql2.Append(" AND a.branch_no LIKE @branch_no_from");
            }
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no LIKE @branch_no_to");
                whereSql2.Append(" AND a.d_branch_no LIKE @branch_no_to");
            }

            // LIKE works as a prefix match, because GetParams appends '%' to the sheet number.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.sheet_no LIKE @sheet_no");
                whereSql2.Append(" AND a.sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.order_status = @order_status");
                whereSql2.Append(" AND a.order_status = @order_status");
            }

            if (conditions.ContainsKey("in_flag") && !string.IsNullOrEmpty(conditions["in_flag"].ToObject<string>().Trim()))
            {
                // ISNULL maps a NULL in_flag to '0', matching the view's first label. A filter
                // value of '0' therefore also finds sheets whose in_flag was never set.
                whereSql.Append(" AND ISNULL(a.in_flag,'0') = @in_flag");
                whereSql2.Append(" AND ISNULL(a.in_flag,'0') = @in_flag");
            }
            //未过效期
            if (conditions.ContainsKey("isNewsQuery") && conditions["isNewsQuery"].ToObject<string>().Trim() == "1")
            {
                whereSql.Append(" AND a.valid_date > GETDATE() ");
            }

            // The returned list is put verbatim into IN(...) below, so it must already be valid
            // SQL list text.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can be placed inside the quoted
            // literals built below. A null branch becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            #region 
            // Operator id "1001" gets no branch restriction. whereSql3 stays empty and the {2}
            // slot becomes an empty string.
            if (currentOperId != "1001")//不是管理员
            {
                if (isAreaLogin)
                {
                    // left(...,4) compares the first four characters of each branch number. A row
                    // is kept when either the sending or the receiving side falls within the
                    // granted list.
                    whereSql3.Append(" AND ( left(aa.d_branch_no,4) IN(" + grantBranch + ")  or  left(aa.branch_no,4) in (" + grantBranch + ") )");
                }
                else
                {
                    if (currentBranchNo == "0000") //总公司门店不是二级采购或者地区是总公司的门店
                    {
                        // For branch "0000", DY rows are kept when aa.branch_no's prefix is not a
                        // branch whose header is someone other than "0000". AP rows must pass that
                        // test on both branch_no and d_branch_no. Here trans_no refers to the
                        // column of aa.
                        whereSql3.Append(@"  and ((trans_no='DY' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) or (trans_no='AP' and left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) and left(aa.d_branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000' ) ))  ");

                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // The allowed set is every branch whose header is the current branch,
                            // plus the current branch itself when its trade_type is '1'. A row
                            // matches when either side's four-character prefix is in that set.
                            whereSql3.Append(" and ((left(aa.d_branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) or (left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))) )");
                        }
                        else
                        {
                            // An ordinary branch sees only the transfers where its own number is
                            // the four-character prefix of either side.
                            whereSql3.Append(" and ( left(aa.d_branch_no,4) = '" + safeBranchNo + "' or  left(aa.branch_no,4) = '" + safeBranchNo + "' ) ");
                        }
                    }
                }
            }
            #endregion
            // "WHERE 1=1" lets every stored fragment begin with AND. whereString and whereString2
            // always get a WHERE clause, and whereString3 is empty when no access filter was
            // added.
            var whereString = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            var whereString2 = whereSql2.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql2.ToString()) : "";
            var whereString3 = whereSql3.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql3.ToString()) : "";

            // The placeholder order is {0} for the first table's half, {1} for the second table's
            // half, and {2} for the outer filter on aa.
            string strSql = string.Format(strSqlView, whereString, whereString2, whereString3);

            return strSql;
        }

        /// <summary>
        /// 获取合计列SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // No totals columns are defined for this report, so null is returned in place of a
            // column list.
            return null;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // This names the column of the merged aa result, whose branch_no is already swapped
            // for rows from the second table.
            return "branch_no";
        }

        /// <summary>
        /// 获取传入的参数化集合
        /// </summary>
        /// <param name="conditions">参数条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are added under exactly the same key checks as in GetSqlString, so the
            // names in the list match the @names in the query.
            List<SqlParameter> result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value cannot be read as a date and gives null, the lower bound falls back
                // to 1900-01-01 00:00:00.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    beginDate = beginTime.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound is 9999-01-01 00:00:00, which is used when the value
                // reads as null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // If the end date is today or later and a time is supplied, that time becomes
                    // the upper bound. Otherwise the bound is pushed to the last second of the
                    // given day: a value at 00:00:00 becomes 23:59:59 of the same day.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)//今天
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE into a prefix match, so "01" matches branch
                // "0101".
                result.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_status") && !string.IsNullOrEmpty(conditions["order_status"].ToObject<string>().Trim()))
            {
                // Status and receipt flag are matched exactly, with no wildcard. The value is
                // compared against the raw codes, not the display labels.
                result.Add(new SqlParameter("@order_status", conditions["order_status"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("in_flag") && !string.IsNullOrEmpty(conditions["in_flag"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@in_flag", conditions["in_flag"].ToObject<string>().Trim()));
            }
            return result;
        }
    }


}
