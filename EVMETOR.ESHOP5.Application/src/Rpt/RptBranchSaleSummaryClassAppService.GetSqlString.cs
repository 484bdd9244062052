/*
 * Builds the T-SQL text for a sales summary per branch and per item class, read from
 * t_da_jxc_daysum. It follows the brand report's steps but groups by B.item_clsno and names
 * classes from t_bd_item_cls. The not_contain_ws flag picks the template. Search filters, the
 * branch limits from GetGrantBranch and IsBranchHeader, and the data-grant limits from
 * CheckDataGrant are added as AND clauses. One string.Format call inserts them at {0}.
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
    public partial class RptBranchSaleSummaryClassAppService : Core.BaseReportAppService<RptBranchSaleSummaryClassDTO>
    {
        /// <summary>
        /// Grouping uses the item's full class number, so items in classes '0101' and '0102' give
        /// two rows for the same branch prefix.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool is_show_zero = false;

            // Only a present, true not_contain_ws selects the POS-only template. If the key is
            // absent, the default false leads to the template that adds A.so_qty and A.so_amt.
            if (conditions.ContainsKey("not_contain_ws") && conditions["not_contain_ws"].ToObject<bool>())
            {

                is_show_zero = conditions["not_contain_ws"].ToObject<bool>();
            }

            string sqlstr = "";
            // The date test keeps only the yyyy-mm-dd text of oper_date, so both boundary days are
            // included whatever the time of day. The final OR test skips daily rows where every
            // listed movement field is zero or null.
            if (is_show_zero)
            {
                // Here so_qty = pos_qty - pos_ret_qty + pos_send_qty, with nulls read as 0: 5
                // sold, 1 returned and 0 sent gives 4. so_amt reads a null pos_amt or
                // pos_ret_amt as 0, and an all-null group shows 0.
                sqlstr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_clsno,D.item_clsname,
                              isnull(sum(isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0  or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY left(A.branch_no,4),C.branch_name,B.item_clsno,D.item_clsname ";


            }
            else
            {
                // Adds A.so_qty and A.so_amt to the POS figures. A null in any so_amt term is read
                // as 0.
                sqlstr = @"SELECT left(A.branch_no,4) as branch_no,C.branch_name,B.item_clsno,D.item_clsname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as so_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as so_amt,
                             isnull(sum(A.avg_cost_amt),0)  as avg_cost_amt,   
                             isnull(sum(A.avg_profit_amt),0) as avg_profit_amt
                        FROM t_da_jxc_daysum A 
	                         left join t_bd_item_info  B on   A.item_no = B.item_no
                             left join t_bd_item_cls  D on   B.item_clsno = D.item_clsno
                             left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  {0} and 
                               (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                               GROUP BY left(A.branch_no,4),C.branch_name,B.item_clsno,D.item_clsname ";

            }

            // sb collects the clauses for {0}, all starting with AND. When nothing is added, {0}
            // becomes empty and the query stays valid.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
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
            // The brand filter also applies here, even though the rows are grouped by class and
            // not by brand.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrWhiteSpace(conditions["item_brand"].ToObject<string>()))
            {
                sb.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrWhiteSpace(conditions["branch_area"].ToObject<string>()))
            {
                sb.Append(" AND C.branch_clsno like @branch_area ");
            }
            // The result is used as SQL text after = or inside IN(...), and, in the 0000 branch
            // without area login, only as a non-empty check.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001") //系统管理员表示全部权限
            {
                if (currentBranchNo != "0000") //总部表示全部权限
                {
                    if (!string.IsNullOrEmpty(grantBranch))//设置了分店权限
                    {
                        // A header branch sees every prefix whose branch_header equals
                        // grantBranch, plus a trade_type '1' branch with that number. A non-header
                        // branch is held to rows whose A.branch_no equals grantBranch.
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
                        sb.Append(" AND left(A.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); //微商城隐藏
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
            // The price-data switch decides whether the grant applies at all. Once enabled, an
            // operator without a grant gets AND 1=2 and an empty result.
            bool enable = base.UsePriceDataAuthorization();
            bool ret = CheckDataGrant(currentOperId, out operRights, out sqlconStr);
            if (enable)
            {
                if (ret)
                {
                    var rightType = operRights;
                    if (rightType == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.ByBrand)
                    {

                        // "1" demands an exact brand in the list. Any other value, with "0" as the
                        // default, matches on the brand's first two or first one characters.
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


            // Only the template's own {0} is a format item, so the clause text from sb is inserted
            // unchanged.
            sqlstr = string.Format(sqlstr, sb.ToString());
            return sqlstr;
        }

    }

}
