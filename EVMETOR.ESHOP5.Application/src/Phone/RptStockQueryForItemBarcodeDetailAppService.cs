/*
 * Builds the SQL text and parameters for a phone report that lists stock per item barcode and per
 * four-character branch, with size and colour names, prices, summed min/max stock targets and the
 * quantity sold over the last 7 and 30 days. GetSqlString starts from a fixed query template whose
 * WHERE clause has a {0} slot. A StringBuilder collects the item and barcode filters, the branch
 * data-permission filter and the brand or class permission filter, and the result fills that slot
 * at the end. GetParams supplies @item_no and @item_barcode, which both the template and the
 * filters read. The operator's stock-view rights are read once per call and written into the SQL
 * as '1'/'0' literals, not passed as parameters.
 */
using System;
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
    /// 商品条码库存详细查询
    /// </summary>
    public class RptStockQueryForItemBarcodeDetailAppService : BasePhoneReportAppService<RptStockQueryForItemBarcodeDetailDTO>
    {

        #region override

        /// <summary>
        /// Stock quantity depends on who asks. Operator "1001" gets the plain sum. For a store
        /// login or an area login, every row counts only when the operator has the stock right. For
        /// a headquarters login, branches whose code starts with '0000' follow the stock right and
        /// all other branches follow the other-stock right; for example, a stock right without the
        /// other-stock right shows headquarters stock and zero for everyone else. Stock value is
        /// zero for branches whose trade_type isn't '8' when the login branch's trade type is '8'
        /// and the operator lacks the other-stock right; otherwise it uses avg_cost from the
        /// matching branch stock row.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql

            string sqlString = "";
            bool stockflag = _grantSrv.HasStockRight(currentOperId);
            bool otherflag = _grantSrv.HasOtherStockRight(currentOperId);

            //用来存储sql语言
            StringBuilder sqlWhere = new StringBuilder();
            // Sales use max, not sum. sale7 and sale30 match on item, barcode and four-character
            // branch, which are all grouping keys, so every row in one output group carries the
            // same sales figure; max returns it once, where sum would add it once per joined row.
            // The windows compare oper_date with date-only strings (style 23) built from
            // getdate(). Both subqueries narrow by @item_no and @item_barcode only when those
            // aren't NULL. The template later goes through string.Format, so any literal brace
            // added to it must be doubled.
            sqlString = @" 
select s.item_no,s.item_barcode ,i.item_name,i.item_subno,b.branch_no,b.branch_name,isnull(max(sale7.sale_qty),0) as week_sale_qty,
isnull(max(sale30.sale_qty),0) as month_sale_qty,
si.price,si.sale_price,si.base_price,isnull(sum(st.min_qty),0) as min_qty,isnull(sum(st.max_qty),0) as max_qty,
stock_amt = SUM(s.stock_qty*(case when '" + (currentBranchTradeType == "8" && !otherflag ? "1" : "0") + @"' = '1' 
and b.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else a.avg_cost end)),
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
end,i.item_picture,g.size_name,h.color_name 
from t_im_barcode_stock s with(nolock)
left join t_im_branch_stock a with(nolock) on s.item_no=a.item_no and s.branch_no=a.branch_no
left join t_bd_item_info i with(nolock) on s.item_no = i.item_no
INNER join t_bd_item_barcode f  on f.item_barcode = s.item_barcode
left join t_bd_size_code g on f.size_id=g.size_id
left join t_bd_color_code h on f.color_id=h.color_id
left join t_bd_branch_info b with(nolock) on left(s.branch_no,4)=b.branch_no
left join t_pc_branch_price si with(nolock) on i.item_no=si.item_no and b.branch_no=si.branch_no
left join t_im_stock_target st with(nolock) on st.branch_no=s.branch_no and st.item_barcode=s.item_barcode 
left join (
  select left(ds.branch_no,4) branch_no,ds.item_no,ds.item_barcode,sum(sale_qty) sale_qty
  from t_rm_daysum ds
  where (@item_no is null or ds.item_no = @item_no)
  and (@item_barcode is null or ds.item_barcode = @item_barcode)
  and ds.oper_date >= convert(char(10), dateadd(dd, -7, getdate()), 23) and ds.oper_date <= convert(char(10), getdate(), 23)
  group by left(ds.branch_no,4),ds.item_no,ds.item_barcode
) as sale7 on s.item_no = sale7.item_no and s.item_barcode = sale7.item_barcode and left(s.branch_no,4) = sale7.branch_no 
left join (
  select left(ds.branch_no,4) branch_no,ds.item_no,ds.item_barcode,sum(sale_qty) sale_qty
  from t_rm_daysum ds
  where (@item_no is null or ds.item_no = @item_no)
  and (@item_barcode is null or ds.item_barcode = @item_barcode)
  and ds.oper_date >= convert(char(10), dateadd(dd, -30, getdate()), 23) and ds.oper_date <= convert(char(10), getdate(), 23)
  group by left(ds.branch_no,4),ds.item_no,ds.item_barcode
) as sale30 on s.item_no = sale30.item_no and s.item_barcode = sale30.item_barcode and left(s.branch_no,4) = sale30.branch_no 
where 1=1 {0}
group by s.item_no, s.item_barcode,i.item_name,i.item_subno,b.branch_no,b.branch_name,si.price,si.sale_price,si.base_price,i.item_picture,g.size_name,h.color_name ";

            #region 查询条件,根据查询条件来设定
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // GetParams gives @item_no a value under exactly this test, so the two checks must
                // stay in step.
                sqlWhere.Append(" AND s.item_no LIKE @item_no ");
            }
            // Uses the same presence test that GetParams uses to send the trimmed text. No
            // wildcards are added, so LIKE matches the whole barcode unless the input itself holds
            // % or _.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND s.item_barcode LIKE @item_barcode ");
   
            }
            #endregion

            #region 数据权限
            // branchList is pasted into the SQL as text, so it must come back already in SQL
            // literal form: one quoted code where it follows =, and a comma-separated list where
            // it sits inside IN(...). An empty result makes each case below add AND 1=2, which
            // returns no rows.
            string branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//权限范围

            // Operator "1001" skips every branch restriction. The three cases below cover a store
            // login, a headquarters area login and a plain headquarters login.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        //如果是门店转配中心:加上--门店转配中心的情况
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A branch that heads others sees the branches listing it as
                            // branch_header, plus itself when its trade_type is '1'.
                            sqlWhere.Append(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchList + " or (trade_type = '1' and branch_no =" + branchList + ") )");
                        }
                        else
                        {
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
                        sqlWhere.Append(" AND left(s.branch_no,4) IN(" + branchList + ")");
                        // An area login sees its granted branches, minus any branch whose
                        // trade_type is '1'.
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
                        // A plain headquarters login sees every branch except those headed by
                        // anything other than '0000' and those with trade_type '1'. Here
                        // branchList only decides whether any rows come back at all.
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
            // CheckDataGrant runs even when UsePriceDataAuthorization is off, but its flag and
            // grant list are only read inside the block below.
            bool check = CheckDataGrant(currentOperId, out dataRightRype, out branchGrant);

            // With brand/class authorization on, a failed grant check hides all rows. A passed
            // check filters by brand or by class, and any other right type adds no filter.
            if (usePriceDataAuth)
            {
                if (check)
                {
                    if (dataRightRype == DataRightType.Brand)
                    {
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level == "1")
                        {
                            sqlWhere.AppendFormat(" AND (i.item_brand IN({0})) ", branchGrant);
                        }
                        else
                        {
                            // Without the six-digit brand setting, a brand passes when either its
                            // first two characters or its first character appear in the grant
                            // list, so item_brand '0312' passes a grant of '03' and also a grant
                            // of '0'.
                            sqlWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", branchGrant);
                        }
                    }
                    else if (dataRightRype == DataRightType.Cls)
                    {
                        // Class rights use the same two-or-one character prefix test on
                        // item_clsno.
                        sqlWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", branchGrant);
                    }
                }
                else
                {
                    sqlWhere.Append(" AND 1=2");
                }
            }

            #endregion

            // Fills the {0} slot in the WHERE clause; with no filters collected it leaves just
            // "where 1=1".
            sqlString = string.Format(sqlString, sqlWhere.ToString());
            #endregion

            return sqlString;
        }

        /// <summary>
        /// Parameters carry non-blank, trimmed values, under the same tests GetSqlString uses;
        /// otherwise they are NULL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Both parameters are always added because the sales subqueries reference @item_no and
            // @item_barcode whether or not a filter is set. A NULL value turns their "@x is null
            // or ..." tests into no filter.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // If the key is present but holds a JSON null, ToObject<string>() returns null and
            // Trim then throws.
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
                sqlParams.Add(new SqlParameter("@item_no", SqlDbType.VarChar, 40) { Value = DBNull.Value });
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim())
                {
                    SqlDbType = SqlDbType.VarChar,
                    Size = 40
                });
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_barcode", SqlDbType.VarChar, 40) { Value = DBNull.Value });
            }

         
            return sqlParams;
        }

        /// <summary>
        /// Sorts on the stock_qty output alias, lowest stock first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "stock_qty ASC";
        }

        #endregion
    }

    #region DTO
    /// <summary>
    /// 商品条码库存详细查询查询DTO
    /// </summary>
    public partial class RptStockQueryForItemBarcodeDetailDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
    }
    #endregion
}
