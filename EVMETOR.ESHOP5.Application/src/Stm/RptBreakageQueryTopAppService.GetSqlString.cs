/*
 * Builds the SQL for the detail view of breakage: approved JO sheets in the @beginDate to @endDate
 * range, one row per distinct set of sheet line values. Each row carries the item, branch and
 * salesman names from dbo functions, reason, price, memo, produce_date, valid_date and six product
 * code names. Filtering follows the summary reports with two extra optional conditions, reason_no
 * and sheet_no. Branch scope by login and brand or category data rights come next, all placed into
 * the template's {0} slot.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损单查询
    /// </summary>
    public partial class RptBreakageQueryTopAppService : BaseReportAppService<RptBreakageQueryTopDTO>
    {

      
        /// <summary>
        /// Unlike the summary queries, the joins are written with JOIN ... ON, so the WHERE holds
        /// only the approval, type and date tests that the filters extend.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The branch_name and order_name values come from database functions evaluated for
            // each output row.
            StringBuilder sb = new StringBuilder();
            // The GROUP BY lists every selected column, including qty and price. Two lines of one
            // sheet with the same item, qty, price, memo and dates come out as one row whose qty
            // and amount are the sums of those lines.
            // db_no '+' shows 入库 with qty and amount 0, and any other db_no gives null. The reason
            // subquery gives null when no code matches and fails if it finds more than one.
            // pro_code1 to pro_code6 are left-joined, so a missing code shows as an empty string.
            // Amount example: qty 4 at 2.25 gives sub_amt 9.00.
            sb.Append(@"SELECT 
                            A.item_no,A.item_barcode,B.item_name,B.item_subno,B.item_size,B.unit_no,
                            dbo.fn_get_branch_name(m.branch_no) as branch_name,
                            m.sheet_no,--单号
                            dbo.fn_get_oper_name(m.order_man) as order_name,--业务员
                            reason=(select code_name from t_bd_base_code where type_no ='OO' and code_id=m.reason_no),--原因
                            a.valid_price,a.memo,
                            (case when m.db_no='-' then '出库' when m.db_no='+' then '入库' end) as db_no,
                            sum(case when m.db_no='-' then (a.real_qty) else 0 end) as real_qty, --数量
                            sum(case when m.db_no='-' then (A.real_qty*(A.valid_price)) else 0 end) as sub_amt, --金额
                            a.produce_date,a.valid_date,
                            pro_code1 = isnull(s1.code_name,''), 
                            pro_code2 =  isnull(s2.code_name,''), 
                            pro_code3 =  isnull(s3.code_name,''), 
                            pro_code4 =  isnull(s4.code_name,''), 
                            pro_code5 =  isnull(s5.code_name,''), 
                            pro_code6 =  isnull(s6.code_name,'')
                        FROM 
                            t_im_sheet_detail a join t_im_sheet_master m on a.sheet_no=m.sheet_no
                            join t_bd_item_info b on A.item_no = B.item_no
                            join t_bd_branch_info h on left(m.branch_no,4) = h.branch_no
                            LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                            LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                            LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                            LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                            LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                            LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6 
                        WHERE  m.approve_flag = 1 and
                                  m.trans_no = 'JO' and
                                  m.work_date between @beginDate and @endDate 
                                {0}
                                  group by  a.real_qty,a.valid_price,m.db_no,m.sheet_no,m.branch_no,m.order_man,m.reason_no,
                            A.item_no,A.item_barcode,B.item_name,B.item_subno,B.item_size,B.unit_no,a.memo,a.produce_date,a.valid_date
                            ,s1.code_name,s2.code_name,s3.code_name,s4.code_name,s5.code_name,s6.code_name
                                ");
            //{0}数据权限标记

            StringBuilder sbFilter = new StringBuilder();

            // Every guard must match the one in GetParams, or the SQL names an undeclared
            // parameter. A key present with a JSON null value adds no filter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // No % is added, so partial matching depends on the bound value.
                sbFilter.Append(" AND m.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND a.item_no like @item_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND m.order_man like @order_man ");
            }

            // Filters on the raw reason code in the master, not on the code name shown in the
            // reason column.
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND m.reason_no like @reason_no ");
            }
            // Narrows the list to matching sheet numbers; with LIKE, a value containing wildcards
            // can match several sheets.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                sbFilter.Append(" AND m.sheet_no like @sheet_no ");
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                // The category filter reads the item table, so only items whose item_clsno matches
                // are listed.
                sbFilter.Append(" AND b.item_clsno like @item_clsno ");
            }


            // Used only in the area-login case, where it is pasted verbatim inside IN(...), so it
            // must be a ready SQL list.
            string grantBranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes keeps the branch inside its quoted literal, e.g. B'2 becomes
            // B''2; null becomes empty.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");

            // Operator 1001 sees all branches. Others get the first matching case: area login,
            // then head office 0000, then a header branch, then the operator's own branch.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)//区域登录只能查询本区域的数据
                {
                    // The sheet branch_no is cut to four characters before comparing, so 00010203
                    // belongs to 0001. The joined branch must also have header 0000 and a
                    // trade_type other than '1'.
                    sbFilter.Append(" AND left(m.branch_no,4) IN(" + grantBranchNos + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    sbFilter.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                }
                else if (this.IsBranchHeader(currentBranchNo)) //查询当前往来单位的数据
                {
                    // Covers the branches headed by the current one, plus the current branch when
                    // its trade_type is '1'.
                    sbFilter.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else
                {
                    // A plain branch sees only sheets whose four-character branch prefix equals
                    // its own number.
                    sbFilter.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }

            //数据权限过滤
            DataRightType dataRightType;
            string brandOrCats;
            // Both values are read on every call, but the grant only matters when price data
            // authorization is on; otherwise no brand or category filter is added.
            bool userPriceDataAuth = UsePriceDataAuthorization();
            bool hasDataAuth = CheckDataGrant(currentOperId, out dataRightType, out brandOrCats);
            if (userPriceDataAuth)
            {
                if (hasDataAuth)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // System setting with default 0; only the value 1 switches to an exact
                        // brand match.
                        string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId(Admin.Contract.SysArgument.brand_one_level_6bit.ToString(), "0");
                        if (brand_one_level_6bit == "1")
                  {
                            sbFilter.AppendFormat(" AND (b.item_brand IN({0})) ", brandOrCats);
                        }
                        else { 
                        // Granted codes are compared with one- and two-character brand prefixes,
                        // so code 1 covers brands 15 and 1A alike.
                        sbFilter.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", brandOrCats);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        // Same prefix matching on item_clsno: granted 12 covers category 1203.
                        sbFilter.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", brandOrCats);
                    }
                }
                else
                {
                    // With no grant while price authorization is on, 1=2 makes the query return no
                    // rows.
                    sbFilter.Append(" AND 1=2");
                }
            }
            // The fragments all start with AND, so they join the WHERE; with none, {0} is empty
            // and GROUP BY follows the date test.
            string sql = string.Format(sb.ToString(), sbFilter);

            return sql;
        }


    }
}
