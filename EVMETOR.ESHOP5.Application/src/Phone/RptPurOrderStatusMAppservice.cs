/*
 * Builds the query and parameters for a phone report of approved purchase order sheets (trans_no
 * 'PO' in t_pm_sheet_master). It returns one row per sheet with its branch name, supplier name,
 * order_status and summed quantity and amount. GetSqlString adds filters from the request
 * conditions and the operator's branch permission into the {0} slot. GetParams supplies a value
 * for every @ placeholder those filters name, under the same key tests. Adding a condition
 * therefore means changing both methods in step.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Rows are typed as RptPurOrderStatusMDTO, whose property names match the select aliases.
    /// </summary>
    public class RptPurOrderStatusMAppservice : BasePhoneReportAppService<RptPurOrderStatusMDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId,
                                              string currentBranchNo,
                                              string currentBranchTradeType,
                                              bool isAreaLogin,
                                              string currentAreaNo)
        {
            // branch_name and supcust_name come from scalar subqueries on the full branch and
            // supplier numbers, with the supplier lookup limited to supcust_flag 'S'; when no row
            // matches, the value is NULL. c.branch_no and c.supcust_no are in GROUP BY because
            // those subqueries read them. Derived table b divides quantity and multiplies price by
            // item_qty from the first combsplit row whose combined item has combine_sta '4', so 10
            // at 1.5 with item_qty 5 becomes 2 at 7.5, still 15. Every line adds, with no sign
            // change.
            const string transSql = @"SELECT  c.sheet_no ,
                                    branch_name = (SELECT TOP 1 branch_name FROM t_bd_branch_info WHERE c.branch_no= branch_no) ,
                                    c.order_status ,
                                    supcust_name = (SELECT TOP 1 sup_name FROM t_bd_supcust_info
                                                            WHERE c.supcust_no= supcust_no AND supcust_flag= 'S') ,
                                    SUM(b.real_qty) AS real_qty ,--采购订单数量  
                                    SUM(b.real_qty * b.valid_price) AS sub_amt  --采购订单金额	   
                            FROM    (SELECT w.real_qty / ISNULL((SELECT TOP 1
                                                                        t.item_qty
                                                                 FROM   t_bd_item_combsplit t
                                                                 LEFT JOIN t_bd_item_info i ON t.comb_item_no = i.item_no
                                                                 WHERE  t.item_no = w.item_no
                                                                        AND i.combine_sta = '4'),1) AS real_qty ,
                                            w.valid_price * ISNULL((SELECT TOP 1
                                                                            t.item_qty
                                                                    FROM    t_bd_item_combsplit t
                                                                    LEFT JOIN t_bd_item_info i ON t.comb_item_no = i.item_no
                                                                    WHERE   t.item_no = w.item_no
                                                                            AND i.combine_sta = '4'),1) AS valid_price ,
                                            w.sheet_no
                                     FROM   t_pm_sheet_detail w with(nolock)) b 
                                    INNER JOIN t_pm_sheet_master c WITH (NOLOCK) ON c.sheet_no = b.sheet_no
                            WHERE   1 = 1
                                    AND c.trans_no = 'PO'
                                    AND c.approve_flag = '1'             
                                    {0}
                            GROUP BY c.sheet_no ,
                                    c.work_date ,
                                    c.branch_no ,
                                    c.supcust_no ,
                                    c.order_status ";

            // Each fragment starts with AND because it follows WHERE 1 = 1 and the fixed filters;
            // if none are added, only trans_no and approve_flag filter.
            var strWhere = new StringBuilder();

            // A key is used only when it is present and non-blank after trimming, the same test
            // GetParams applies before adding the matching parameter.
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
            // GetParams appends % to sheet_no, so a partial sheet number finds every sheet that
            // starts with it.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.sheet_no like @sheet_no");
            }
            // isnull turns a missing supplier into empty text, which never matches the non-blank
            // value required here; GetParams adds no %, so this is an exact match unless the value
            // itself holds LIKE wildcards.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND (isnull(c.supcust_no,'') like @supcust_no)");
            }
            // The key is spelled order_Status, with a capital S, in both methods, and GetParams
            // maps '-1' to a wildcard.
            if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.order_status like @order_Status");
            }

            //权限
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' skips all permission filtering; every other operator falls into
            // exactly one of three cases, chosen by currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                //如果当前登陆用户分店
                if (currentBranchNo != "0000")
                {
                    // A branch header sees rows whose four-character branch it heads, plus its own
                    // row when that is trade_type '1'; grantBranch goes into the text exactly as
                    // GetGrantBranch returns it.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            //是分店头：按照分店类型的权限分配
                            strWhere.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            //只能查看当前分店的信息
                            strWhere.Append(" AND left(c.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // 1=2 matches nothing, so an operator with no granted branch gets an empty
                        // report.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // For an area login under '0000', both fragments apply, keeping only granted
                    // branches that are not trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //是本部经理,且处于区域级，
                        strWhere.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                        //只能查看零售分店下属疏通网点(连锁非的数据包括了零售的)
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here the granted list is only checked for emptiness; the filter excludes
                    // branches whose header is not '0000' or whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //是本部经理,且不处于区域级
                        //只能查看零售外其他类型分店的数据(权限可灵活修改绑定部份分店权限)
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }
            // Format fills {0} with the collected fragments, or with empty text when there are
            // none; the statement can hold no other braces.
            string sql = string.Format(transSql, strWhere);

            return sql;
        }

        /// <summary>
        /// Adds one parameter for each placeholder GetSqlString wrote, using the identical key
        /// tests.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A token that converts to no date falls back to 1900-01-01 so the placeholder
                // still has a value.
                var paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }

                paramList.Add(new SqlParameter("@beginDate", paramBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // With no date, the bound is 9999-01-01. Otherwise 23:59:59 is always added: an
                // end date at 00:00 becomes 23:59:59 that day, while one at 10:00 moves to
                // 09:59:59 the next day.
                var paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramList.Add(new SqlParameter("@endDate", paramEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes branch_no a prefix match, so '0101' also finds '010105'.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // supcust_no is passed without %, so the LIKE filter compares it as typed.
                paramList.Add(new SqlParameter("@supcust_no",conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim()))
            {
                // '-1' becomes %, which matches any non-null order_status; any other value is
                // passed trimmed and matches exactly unless it holds wildcards.
                paramList.Add(new SqlParameter("@order_Status", conditions["order_Status"].ToObject<string>().Trim().Equals("-1")? "%" : conditions["order_Status"].ToObject<string>().Trim()));
            }

            return paramList;
        }

        /// <summary>
        /// The default order puts the newest work_date first; work_date is one of the GROUP BY
        /// columns.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "work_date desc";
        }
    }
}
