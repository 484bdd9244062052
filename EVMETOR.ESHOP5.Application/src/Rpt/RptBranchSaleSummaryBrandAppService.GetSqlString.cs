/*
 * Builds the T-SQL text for a sales summary per branch and per brand, read from t_da_jxc_daysum.
 * GetSqlString picks one of two query templates from the not_contain_ws condition. It then
 * collects extra WHERE clauses in a StringBuilder: optional search filters, branch limits from
 * GetGrantBranch and IsBranchHeader, and item limits from CheckDataGrant. Each clause starts with
 * AND, and string.Format places them all in the template's {0} slot at the end. The returned text
 * names @beginDate, @endDate and the filter parameters but sets no values for them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBranchSaleSummaryBrandAppService : Core.BaseReportAppService<RptBranchSaleSummaryBrandDTO>
    {
        /// <summary>
        /// Rows are summed per four-character branch prefix and brand. Daily rows for branch
        /// numbers that share their first four characters add into one line, named from the
        /// branch_info row with that prefix.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool is_show_zero = false;

            // is_show_zero ends true only when not_contain_ws is present and true. A missing or
            // false value keeps the template that also adds so_qty and so_amt.
            if (conditions.ContainsKey("not_contain_ws") && conditions["not_contain_ws"].ToObject<bool>())
            {

                is_show_zero = conditions["not_contain_ws"].ToObject<bool>();
            }

            string sqlstr = "";
            // Both templates compare CONVERT(varchar(10), oper_date, 20), the yyyy-mm-dd part of
            // the timestamp, as text against @beginDate and @endDate. Any time of day on the end
            // date therefore still falls inside the inclusive range.
            if (is_show_zero)
            {
                // POS-only figures. Here so_qty = pos_qty - pos_ret_qty + pos_send_qty, with each
                // null read as 0: 10 sold, 2 returned and 1 sent gives 9. so_amt reads a null
                // pos_amt or pos_ret_amt as 0 too. The outer isnull turns an all-null group into 0.
                sqlstr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_brand,D.item_brandname,
                               isnull(sum(isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_brand  D on   B.item_brand = D.item_brand
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and
                              (isnull(A.pos_qty,0) <> 0  or  isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0  or isnull(A.pos_send_qty,0) <> 0)
                                 GROUP BY left(A.branch_no,4),C.branch_name,B.item_brand,D.item_brandname ";
            }
            else
            {
                // Same shape as the POS-only query, plus A.so_qty and A.so_amt. In so_amt, a null
                // in any of the three fields is read as 0. The last WHERE test also
                // drops rows where all six movement fields are zero or null.
                sqlstr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_brand,D.item_brandname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_brand  D on   B.item_brand = D.item_brand
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and
                               (isnull(A.pos_qty,0) <> 0  or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                                 GROUP BY left(A.branch_no,4),C.branch_name,B.item_brand,D.item_brandname ";
            }

            // Because every clause begins with AND, an empty sb leaves the date test joined
            // straight to the movement test, and the WHERE stays valid.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each search filter is added only when its key exists and its value is not blank. The
            // clause tests LIKE against a parameter, so any wildcard comes from the parameter's
            // value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                sb.Append(" AND A.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrWhiteSpace(conditions["item_clsno"].ToObject<string>()))
            {
                sb.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrWhiteSpace(conditions["sup_no"].ToObject<string>()))
            {
                sb.Append(" AND B.main_supcust like @sup_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrWhiteSpace(conditions["item_brand"].ToObject<string>()))
            {
                sb.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrWhiteSpace(conditions["branch_area"].ToObject<string>()))
            {
                // branch_area tests the class of the prefix branch in C. A prefix with no
                // branch_info row has a null branch_clsno and fails this test.
                sb.Append(" AND C.branch_clsno like @branch_area ");
            }
            // grantBranch goes into the SQL as literal text. Its content must therefore read as
            // valid SQL both after = and inside IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001") //系统管理员表示全部权限
            {
                if (currentBranchNo != "0000") //总部表示全部权限
                {
                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        // A branch-header login sees every prefix whose branch_header equals
                        // grantBranch, plus a trade_type '1' branch whose own number equals it.
                        // Other logins match A.branch_no exactly, so other branch numbers under
                        // the same prefix are left out.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(A.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )"); // 仓库的branch_header也设置为'0000' 微商城的也算进来
                        }
                        else
                        {
                            sb.AppendFormat(" AND A.branch_no={0}", grantBranch);
                        }
                    }
                    else
                    {//有设置分店权限 没有分配分店资料权限
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//试图登录总部PDA看到别的仓库
                {

                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        sb.AppendFormat(" AND A.branch_no IN({0})", grantBranch);
                        sb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");  //微商城影藏
                    }
                    else
                    {//有设置分店权限 没有分配分店资料权限
                        sb.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")//登录总部PDA
                {
                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        sb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType operRights;

            string sqlconStr = "";
            // CheckDataGrant runs either way, but its result only counts when
            // UsePriceDataAuthorization returns true. In that case a false result adds AND 1=2,
            // which keeps the SQL valid but returns no rows.
            bool enable = base.UsePriceDataAuthorization();
            bool ret = CheckDataGrant(currentOperId, out operRights, out sqlconStr);
            if (enable)
            {
                if (ret)
                {
                    var rightType = operRights;
                    if (rightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ByBrand)
                    {

                        // With brand_one_level_6bit set to "1", brands must be listed exactly; the
                        // default passed is "0". Otherwise a brand passes when its first two or
                        // first one characters are in sqlconStr: a listed '01' admits brand
                        // '0105'.
                        string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (value == "1")
                        {
                            sb.AppendFormat(" AND (B.item_brand IN({0})) ", sqlconStr);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", sqlconStr);
                        }
                    }
                    else if (rightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ByClass)
                    {
                        sb.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", sqlconStr);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }


            sqlstr = string.Format(sqlstr, sb.ToString());
            return sqlstr;
        }

    }


}
