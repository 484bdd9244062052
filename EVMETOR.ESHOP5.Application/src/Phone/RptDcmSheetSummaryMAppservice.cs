/*
 * Builds the query and parameters for a phone report that lists each approved sheet in
 * t_im_sheet_master with trans_no 'DI' or 'DO', along with its summed quantity and amount.
 * GetSqlString builds a where fragment from the request conditions and from the operator's branch
 * permission, then places it in the {0} slot of a fixed statement. GetParams supplies the values
 * for the @ placeholders that fragment names. Both methods test each condition key the same way,
 * so changing one test without the other leaves a placeholder with no value.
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
    /// Rows come back as RptDcmSheetSummaryMDTO, whose property names match the select aliases
    /// sheet_no, branch_name, d_branch_name, work_date, real_qty and sub_amt.
    /// </summary>
    public class RptDcmSheetSummaryMAppservice : BasePhoneReportAppService<RptDcmSheetSummaryMDTO>
    {
        /// <summary>
        /// Returns the full SQL text; the permission inputs only shape the where fragment, and
        /// currentBranchTradeType is not read here.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                              string currentOperId,
                                              string currentBranchNo,
                                              string currentBranchTradeType,
                                              bool isAreaLogin,
                                              string currentAreaNo)
        {
            // Derived table b rescales each detail line by item_qty, taken from the first
            // t_bd_item_combsplit row for that item whose combined item has combine_sta '4'.
            // Quantity is divided and price multiplied, so qty times price is unchanged: 12 at 2
            // with item_qty 6 becomes 2 at 12, still 24. With no such row, ISNULL uses 1. 'DI'
            // lines add and 'DO' lines subtract, so a 'DO' line of 5 at 3 gives -5 and -15. Style
            // 120 turns work_date into yyyy-mm-dd text.
            const string transSql = @"SELECT  c.sheet_no ,
                                    dbo.fn_get_branch_name(LEFT(c.branch_no,4)) AS branch_name ,
                                    dbo.fn_get_branch_name(LEFT(c.d_branch_no,4)) AS d_branch_name ,
                                    CONVERT(VARCHAR(10),c.work_date,120) AS work_date ,
                                    SUM(CASE c.trans_no
                                          WHEN 'DI' THEN b.real_qty
                                          ELSE b.real_qty * -1
                                        END) AS real_qty ,---配送数量  
                                    SUM(CASE c.trans_no
                                          WHEN 'DI' THEN b.real_qty * b.valid_price
                                          ELSE b.real_qty * b.valid_price * -1
                                        END) AS sub_amt  --配送金额	   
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
                                     FROM   t_im_sheet_detail w WITH (NOLOCK)) b
                            INNER JOIN t_im_sheet_master c WITH (NOLOCK) ON c.sheet_no = b.sheet_no
                            WHERE   1 = 1
                                    AND (c.trans_no = 'DI'
                                    OR c.trans_no = 'DO')
                                    AND c.approve_flag = '1'             
                                    {0}
                            GROUP BY c.sheet_no ,
                                    c.branch_no ,
                                    c.d_branch_no ,
                                    c.work_date ";

            // Each fragment begins with AND because it follows WHERE 1 = 1 and the fixed filters;
            // if it stays empty, only those filters apply.
            var strWhere = new StringBuilder();

            // A key counts only when it is present and non-blank after trimming; GetParams uses
            // the same test, so @beginDate is declared exactly when this line is added.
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
                // With the trailing % that GetParams appends, LIKE becomes a prefix match on the
                // branch number.
                strWhere.Append(" AND c.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.d_branch_no like @d_branch_no");
            }

            //权限
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator '1001' gets no permission filter at all; every other operator falls into
            // exactly one of three cases, chosen by currentBranchNo and isAreaLogin.
            if (currentOperId != "1001")
            {
                //如果当前登陆用户分店
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is written into the SQL text exactly as GetGrantBranch
                        // returns it, once beside = and once inside IN, so its format must suit
                        // each spot.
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
                        // 1=2 is never true, so an operator with no granted branch gets an empty
                        // report rather than unfiltered rows.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // For an area login under '0000', both fragments below apply together: rows
                    // must be in the granted list and outside every trade_type '1' branch.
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
                    // Without an area login, the granted list is only checked for emptiness and is
                    // not inserted; the filter drops branches whose header is not '0000' or whose
                    // trade_type is '1'.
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
            // string.Format fills {0}, so the statement must hold no other braces or Format
            // throws.
            string sql = string.Format(transSql, strWhere);

            return sql;
        }

        /// <summary>
        /// Builds a value for each placeholder GetSqlString wrote, using the same key tests so the
        /// two stay paired.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var paramList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to no date, the bound falls back to 1900-01-01 so
                // @beginDate still has a value.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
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
                // An end date at exactly midnight moves to 23:59:59 the same day so that day's
                // sheets are included, while one with a time such as 14:30 is kept; a token that
                // converts to no date gives 9999-01-01.
                var paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    paramEndDate = endDate.Value.TimeOfDay == TimeSpan.Zero ? endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59) : endDate.Value;
                }
                paramList.Add(new SqlParameter("@endDate", paramEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus %, so '0101' matches branch numbers '0101' and '010105'
                // alike.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            return paramList;
        }

        /// <summary>
        /// work_date is selected as yyyy-mm-dd text, so descending text order puts the newest date
        /// first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "work_date desc";
        }
    }
}
