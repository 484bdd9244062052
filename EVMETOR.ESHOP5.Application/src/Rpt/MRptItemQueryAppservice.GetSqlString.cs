/*
 * Builds the SQL for an item price lookup in one branch. A fixed SELECT template gets two inserts:
 * a branch number, and a WHERE suffix. The suffix is built from optional filters, the operator's
 * branch scope and the price data rights. Filters use named parameters such as @item_no, so the
 * parameter list must be built from the same conditions. Scope and rights clauses are pasted in as
 * literal SQL text.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class MRptItemQueryAppservice : BasePhoneReportAppService<MRptItemQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} sits inside quotes and picks the branch whose price rows are inner-joined, so
            // items with no price row for that branch are left out. A branch price is used unless
            // it is NULL, in which case the item's own price is used. item_name is cut to 30
            // characters. {1} takes the appended clauses, which is why the text ends in where 1=1.
            string sql = @"SELECT a.item_no, a.item_subno, item_name=left(a.item_name,30),a.unit_no
,ISNULL(b.sale_price, a.sale_price) as sale_price
,ISNULL(b.vip_price, a.vip_price) as vip_price,
dbo.fn_get_branch_price(a.item_no,'price',b.branch_no) as price
   FROM t_bd_item_info a 
   Inner JOIN t_pc_branch_price b ON b.branch_no = '{0}' and a.item_no = b.item_no 
where 1=1 {1}";
            StringBuilder where = new StringBuilder();

            // A filter is added only when its key exists and the trimmed value is not empty.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.branch_no like @branch_no ");
            }
            // One @item_no value is tested against item number, sub number, name and item_rem.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND (a.item_no like @item_no or a.item_subno like @item_no  or  a.item_name like @item_no or a.item_rem like  @item_no) ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_brand=@item_brand ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_clsno=@item_clsno ");
            }


            // The admin and super-grant holders get no branch scope clause.
            bool IsGrantSuper = _grantSrv.SuperGrant_flag(currentOperId);

            // branchNo goes into the clauses as raw SQL text. It is a single value for branch
            // operators and the contents of an IN list for area logins.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            //分店管理员
            if (currentOperId != GlobalVar.AdminId && !IsGrantSuper)
            {
                if (currentBranchNo != GlobalVar.HeadBranchId)
                {
                    // An empty grant adds AND 1=2, which returns no rows.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // A branch that heads others sees the branches it heads, plus itself when
                        // its trade_type is '1'. Any other branch sees only its own four-character
                        // prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {
                            where.Append(" AND left(b.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == GlobalVar.HeadBranchId && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        where.Append(" AND left(b.branch_no,4) IN(" + branchNo + ")");
                        where.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == GlobalVar.HeadBranchId)
                {
                    // This case drops every branch that has a branch_header other than '0000' or a
                    // trade_type of '1'.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        where.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
            }

            // 价格段数据权限
            Domain.Admin.Contract.DataRightType rightType;
            string rightParm;
            bool enabled = UsePriceDataAuthorization();
            bool bHasData = CheckDataGrant(currentOperId, out rightType, out rightParm);
            if (enabled)
            {
                if (bHasData)
                {

                    // rightParm goes straight into IN(...). Brands or classes match on their first
                    // two or first one characters. Take rightParm '0','12': brand 05A passes on
                    // its first character and 123 on its first two. Setting brand_one_level_6bit
                    // to '1' makes brands match exactly instead.
                    if (rightType == Domain.Admin.Contract.DataRightType.品牌)
                    {
                        string strItembrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (strItembrand == "1")
                        {
                            where.AppendFormat(" AND (a.item_brand IN({0})) ", rightParm);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightParm);
                        }
                    }
                    else if (rightType == Domain.Admin.Contract.DataRightType.类型)
                    {
                        where.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightParm);
                    }

                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }

            // A null from GetFirstBranchNo becomes an empty string. Single quotes are doubled
            // because the value sits inside a quoted literal.
            string sql1 = string.Format(sql, (GetFirstBranchNo(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo) ?? string.Empty).Replace("'", "''"), where);
            return sql1;
        }

    }
}
