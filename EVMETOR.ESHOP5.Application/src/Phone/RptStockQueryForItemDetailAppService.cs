/*
 * Builds the SQL text and parameters for a phone report of stock per item and per four-character
 * branch, with prices, summed min/max stock targets and 7- and 30-day sales. GetSqlString fills
 * the {0} slot of a fixed query template with filters collected in a StringBuilder. These are the
 * optional item filter, a branch data-permission filter chosen by operator, login branch and area
 * flag, and a brand or class permission filter. GetParams always supplies @item_no, which both the
 * sales subqueries and the item filter read. GetDefaultSort lists the lowest stock first.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 商品库存详细查询
    /// </summary>
    public class RptStockQueryForItemDetailAppService : BasePhoneReportAppService<RptStockQueryForItemDetailDTO>
    {

        #region override

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql

            string sqlString = "";
            bool stockflag = _grantSrv.HasStockRight(currentOperId);
            bool otherflag = _grantSrv.HasOtherStockRight(currentOperId);

            //用来存储sql语言
            StringBuilder sqlWhere = new StringBuilder();
            // Sales are summed per item and per four-character branch, so each branch row gets its
            // own 7- and 30-day figures. The windows use datetime comparisons against the current
            // time, not whole days: run at 15:00 on the 10th, the 7-day figure counts from 15:00
            // on the 3rd up to now. Both subqueries read @item_no, which is NULL when no item
            // is chosen. Stock value uses the avg_cost on each branch stock row.
            sqlString = @" 
select i.item_no,i.item_name,i.item_subno,b.branch_no,b.branch_name,isnull(sum(sale7.sale_qty),0) as week_sale_qty,
isnull(sum(sale30.sale_qty),0) as month_sale_qty,
si.price,si.sale_price,si.base_price,isnull(sum(st.min_qty),0) as min_qty,isnull(sum(st.max_qty),0) as max_qty,
stock_amt = SUM(s.stock_qty*(case when '" + (currentBranchTradeType == "8" && !otherflag ? "1" : "0") + @"' = '1' 
and b.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end)),
stock_qty = 
case when " + (currentOperId != "1001" ? "1=1" : "1=0") + @" then
    case '" + (currentBranchNo != "0000" || isAreaLogin ? "1" : "0") + @"'
    when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
    then
    --库存数量(1001和操作员)             
    sum(case '" + (stockflag ? "1" : "0") + @"'  when '1' then s.stock_qty 
                            when '0' then 0 end )
    
    when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
    then   
    --库存数量(1001和操作员) (其它用户 自营店)   
            sum(
            case when left(s.branch_no,4) = '0000'
            then  case '" + (stockflag ? "1" : "0") + @"'  when '1' then s.stock_qty 
                            when '0' then 0 end 
            else   case '" + (otherflag ? "1" : "0") + @"' when '1' then s.stock_qty 
                            when '0' then 0 end 
            end
            )
    end
else sum(s.stock_qty)
end,i.item_picture
from t_im_branch_stock s with(nolock)
left join t_bd_item_info i with(nolock) on s.item_no = i.item_no
left join t_bd_branch_info b with(nolock) on left(s.branch_no,4)=b.branch_no
left join t_pc_branch_price si with(nolock) on i.item_no=si.item_no and b.branch_no=si.branch_no
left join t_im_stock_target st with(nolock) on left(st.branch_no,4)=b.branch_no and st.item_no=s.item_no
left join 
(
select ds.item_no,left(ds.branch_no,4) as branch_no,sum(sale_qty) sale_qty from t_rm_daysum ds where (@item_no is null or ds.item_no=@item_no) and ds.oper_date>= dateadd(dd,-7,getdate()) 
and  ds.oper_date<getdate() 
group by ds.item_no,left(ds.branch_no,4)
) as sale7 on s.item_no=sale7.item_no and left(s.branch_no,4) = sale7.branch_no
left join 
(
select ds.item_no,left(ds.branch_no,4) as branch_no,sum(sale_qty) sale_qty from t_rm_daysum ds where (@item_no is null or ds.item_no=@item_no) and ds.oper_date>= dateadd(dd,-30,getdate()) 
and  ds.oper_date<getdate() 
group by ds.item_no,left(ds.branch_no,4)
) as sale30 on s.item_no=sale30.item_no and left(s.branch_no,4) = sale30.branch_no
where 1=1 {0}
group by i.item_no,i.item_name,i.item_subno,b.branch_no,b.branch_name,si.price,si.sale_price,si.base_price,i.item_picture";

            #region 查询条件,根据查询条件来设定
            //商品编号设定
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Added under the same test that makes GetParams give @item_no a value. No
                // wildcards are added, so LIKE compares the whole code unless the input itself
                // holds % or _.
                sqlWhere.Append(" AND s.item_no LIKE @item_no ");
            }

            #endregion

            #region 数据权限
            // GetGrantBranch's result is pasted into the SQL as text, so it must already be
            // quoted: one code after =, and a comma-separated list inside IN(...). When it is
            // empty, each case below adds AND 1=2 and the report comes back empty.
            string branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//权限范围

            // Operator "1001" sees every branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        //如果是门店转配中心:加上--门店转配中心的情况
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A heading branch covers the branches listing it as branch_header,
                            // plus itself when its trade_type is '1'.
                            sqlWhere.Append(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") )");
                        }
                        else
                        {
                            // Any other store sees only its own four-character branch code.
                            sqlWhere.Append(" AND left(s.branch_no,4)=" + branchList);
                        }
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // An area login gets its granted branches, minus those with trade_type
                        // '1'.
                        sqlWhere.Append(" AND left(s.branch_no,4) IN(" + branchList + ")");
                        sqlWhere.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        // A headquarters login without an area excludes branches headed by
                        // anything but '0000' and branches with trade_type '1'.
                        sqlWhere.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sqlWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 品牌大类权限判断

            DataRightType dataRightRype;
            string branchGrant;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // The grant flag and grant list from this call are only used when
            // UsePriceDataAuthorization returned true.
            bool check = CheckDataGrant(currentOperId, out dataRightRype, out branchGrant);

            if (usePriceDataAuth)
            {
                if (check)
                {
                    if (dataRightRype == DataRightType.Brand)
                    {
                        // The system setting brand_one_level_6bit (default "0") decides whether
                        // brand rights compare the full item_brand or only its leading characters.
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level == "1")
                        {
                            sqlWhere.AppendFormat(" AND (i.item_brand IN({0})) ", branchGrant);
                        }
                        else
                        {
                            // Leading-character match: a grant of '05' passes item_brand '0521'
                            // through the two-character test, and a grant of '0' passes it through
                            // the one-character test.
                            sqlWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", branchGrant);
                        }
                    }
                    else if (dataRightRype == DataRightType.Cls)
                    {
                        // Class rights use the same two-or-one character prefix test on
                        // item_clsno. Other right types leave items unfiltered.
                        sqlWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", branchGrant);
                    }
                }
                else
                {
                    // A failed grant check with authorization on hides every row.
                    sqlWhere.Append(" AND 1=2");
                }
            }

            #endregion

            // Fills the WHERE slot. string.Format parses the whole template, so any literal brace
            // added to the SQL must be doubled.
            sqlString = string.Format(sqlString, sqlWhere.ToString());
            #endregion

            return sqlString;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim())
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 40
                });
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_no", SqlDbType.VarChar, 40) { Value = System.DBNull.Value });
            }
            return sqlParams;
        }

        /// <summary>
        /// Sorts on the stock_qty alias, lowest first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "stock_qty ASC";
        }

        #endregion
    }

    #region DTO
    /// <summary>
    /// 商品库存详细查询查询DTO
    /// </summary>
    public partial class RptStockQueryForItemDetailDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
    }
    #endregion
}
