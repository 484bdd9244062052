/*
 * Produces the SQL pieces a phone report needs to list stock per item barcode with its size and
 * color: GetSqlString returns a grouped SELECT over barcode stock, GetSumSqlString the totals
 * expression and GetParams the SqlParameter values. Rights and branch data are written into the
 * query text as '1'/'0' flags, while search, size, color and other filters become @ placeholders
 * appended into the single {0} slot. GetParams must add a parameter for every placeholder under
 * the same present-and-non-empty test, or SQL Server rejects the query for an undeclared variable.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class RptStockQueryForItemBarcodeAppservice : BasePhoneReportAppService<RptStockQueryForItemBarcodeDTO>
    {
        #region 生成SQL
        /// <summary>
        /// Quantities come from barcode stock rows a; item data and avg_cost come through a LEFT
        /// JOIN to branch stock on item and branch. The WHERE test i.item_stock = '1' still drops
        /// every barcode row without a matching item, and only rows with a.stock_qty other than 0
        /// are read.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            string strSql = "";

            var grantService = new OperGrantService();
            bool stockflag = grantService.HasStockRight(currentOperId);
            bool otherflag = grantService.HasOtherStockRight(currentOperId);
            // The flags are computed once and spliced into the SQL as '1' or '0'; notAdmin is "0"
            // only for operator 1001, which makes stock_qty a plain sum of barcode quantities.
            string notAdmin = currentOperId != "1001" ? "1" : "0";
            // storeUser is "1" for any branch other than "0000" or any area login; then every
            // quantity depends on stockRight alone, and false gives stock_qty 0.
            string storeUser = (currentBranchNo != "0000" || isAreaLogin) ? "1" : "0";
            // For a "0000" login the choice is per row: branches starting '0000' follow
            // stockRight, all others otherRight, e.g. stockRight "1" and otherRight "0" counts
            // '000001' rows and adds 0 for '0101' rows.
            string stockRight = stockflag ? "1" : "0";
            string otherRight = otherflag ? "1" : "0";
            // With hideCost "1", barcode rows of branches whose trade_type is not '8' add 0 to
            // stock_amt; other rows add quantity times avg_cost, e.g. 4 units at 3.0 add 12.0.
            string hideCost = (currentBranchTradeType == "8" && !otherflag) ? "1" : "0";

            // Collects AND fragments that string.Format later places at {0}, after the template's
            // fixed conditions.
            StringBuilder M = new StringBuilder();
            //是否出现成本
            strSql = @"                           
SELECT                        
item_no = s.item_no,item_name = LEFT(i.item_name,14),
stock_qty = 
case when '" + notAdmin + @"' = '1' then
    case '" + storeUser + @"'
    when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
    then
    --库存数量(1001和操作员)             
    sum(case '" + stockRight + @"'  when '1' then a.stock_qty 
                            when '0' then 0 end )
    
    when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
    then   
    --库存数量(1001和操作员) (其它用户 自营店)   
            sum(
            case when left(a.branch_no,4) = '0000'
            then  case '" + stockRight + @"'  when '1' then a.stock_qty 
                            when '0' then 0 end 
            else   case '" + otherRight + @"' when '1' then a.stock_qty 
                            when '0' then 0 end 
            end
            )
    end
else sum(a.stock_qty)
end,

stock_amt = SUM(a.stock_qty*(case when '" + hideCost + @"' = '1' 
and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))
,a.item_barcode,g.size_id,g.size_name,h.color_id,h.color_name 
FROM t_im_barcode_stock a with(nolock) 
LEFT join t_im_branch_stock s with(nolock)   on a.item_no=s.item_no and a.branch_no=s.branch_no 
LEFT JOIN t_bd_item_info i ON s.item_no = i.item_no
LEFT JOIN t_bd_branch_info info ON info.branch_no=a.branch_no
LEFT join t_bd_item_barcode f  on f.item_barcode = a.item_barcode
left join t_bd_size_code g on f.size_id=g.size_id
left join t_bd_color_code h on f.color_id=h.color_id
WHERE 1=1 AND i.item_stock = '1'  AND (a.stock_qty <> 0 ) {0}
GROUP BY s.item_no,i.item_name,i.item_subno,i.item_rem,i.item_supcust,i.price,i.sale_price,
i.unit_no,i.item_size,i.item_clsno,i.item_brand,i.item_subname,i.purchase_spec,i.item_englishname,a.item_barcode,g.size_id,g.size_name,h.color_id,h.color_name  " ;
           


            //搜索信息
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch filter uses the barcode row's branch, as a prefix pattern from GetParams.
                M.Append(" AND a.branch_no LIKE @branch_no ");

            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Also matches the barcode itself, besides item number, sub number, name and
                // combined items containing the item under the same four-character branch prefix.
                M.Append(" AND (( a.item_barcode LIKE @search or s.item_no LIKE @search or EXISTS(SELECT 1 FROM t_bd_item_element e WHERE e.item_no = s.item_no and e.branch_no = left(a.branch_no,4) and e.comb_item_no LIKE @search) ) or i.item_subno LIKE @search or i.item_name LIKE @search )  ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                M.Append(" AND info.branch_clsno=@branch_clsno");//门店类型
            }
            if (conditions.ContainsKey("size") && !string.IsNullOrEmpty(conditions["size"].ToObject<string>().Trim()))
            {
                // Size and color compare exactly against the ids stored on the barcode's own
                // t_bd_item_barcode row.
                M.Append(" AND f.size_id=@size");
            }
            if (conditions.ContainsKey("color") && !string.IsNullOrEmpty(conditions["color"].ToObject<string>().Trim()))
            {
                M.Append(" AND f.color_id=@color");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class, brand and main supplier are prefix matches on the trimmed value plus %.
                M.Append(" AND i.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                M.Append(" AND i.item_brand LIKE @item_brand ");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                M.Append(" AND i.main_supcust LIKE @item_supcust ");
            }

            //-->一经销管理人员查询店号权限控制(自营店可查看自己门店(除105供应链和001联采员及部分管理员){部门权限为操作员所在部门以及下级部门},105供应链和001联采员及部分管理员 可查看所有门店){除1001}
            bool Supergrant = _grantSrv.SuperGrant_flag(currentOperId);
            // Branch scoping mirrors the item report but tests a.branch_no; grantbranch is spliced
            // in unquoted, so it must already be SQL text.
            string grantbranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 or a super grant sees every branch; otherwise an empty grantbranch
            // adds AND 1=2 and returns no rows.
            if (currentOperId != "1001" && Supergrant == false)
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // A branch header sees branches headed by grantbranch, plus grantbranch
                        // itself with trade_type '1'; other stores only their own four-character
                        // prefix.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            //增加委托门店 区域经理查看门店库存无数据问题
                            M.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ") )");
                        }
                        else
                            M.Append(" AND left(a.branch_no,4)=" + grantbranch);
                    }
                    else
                        M.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && (isAreaLogin == true))
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // Area logins at "0000" keep the granted list but lose every branch with
                        // trade_type '1'.
                        M.Append(" AND left(a.branch_no,4) IN(" + grantbranch + ")");
                        M.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); // eh declude the commission not include
                    }
                    else
                        M.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // grantbranch only gates this path; branches headed other than '0000' or
                        // with trade_type '1' are dropped.
                        M.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        M.Append(" AND 1=2");
                }

            }

            //库存查询数据权限
            bool projRole = base.IsProjectRole(currentOperId);
            Domain.Admin.Contract.DataRightType dataGrantType;
            string strGrantClass;
            var dataAuthFlag = UsePriceDataAuthorization();
            var isDatagrant = CheckDataGrant(currentOperId, out dataGrantType, out strGrantClass);
            // When price data authorization or a project role applies, a missing grant returns
            // nothing; Brand and Category grants filter by code prefix, other grant types add no
            // filter.
            if (dataAuthFlag || projRole)
            {
                if (isDatagrant)
                {
                    if (dataGrantType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // Setting "1" requires the whole brand code in the list; otherwise the
                        // first two or first one characters are tested.
                        string control = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        //是否填充到6位
                        if (control == "1")
                        {
                            M.AppendFormat(" AND (i.item_brand IN({0})) ", strGrantClass);
                        }
                        else
                        {
                            M.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", strGrantClass);
                        }
                    }
                    else if (dataGrantType == Domain.Admin.Contract.DataRightType.Category)
                    {
                        M.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", strGrantClass);
                    }
                }
                else
                {
                    M.Append(" AND 1=2");
                }
            }

            // Only the template is parsed, so braces inside M's text pass through unchanged.
            string strSqlAll = string.Format(strSql, M);

            //字符串操作
            return strSqlAll;


        }

        /// <summary>
        /// Uses the SELECT's stock_qty and stock_amt aliases; renaming those columns breaks the
        /// totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) as stock_qty,SUM(stock_amt) as stock_amt";
        }

        /// <summary>
        /// Each present key must hold a non-null string, since its value is trimmed before use.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            DateTime? date = DateTime.Now;

            List<SqlParameter> paramsList = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 includes the added %, so at most seven branch characters reach the
                // pattern, e.g. "0101" becomes "0101%".
                paramsList.Add(new SqlParameter("@branch_no", "" + conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Contains pattern capped at 50 characters, e.g. "red" becomes "%red%".
                paramsList.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            if (conditions.ContainsKey("size") && !string.IsNullOrEmpty(conditions["size"].ToObject<string>().Trim()))
            {
                // Size and color get no wildcard, matching the equality tests in GetSqlString.
                paramsList.Add(new SqlParameter("@size", conditions["size"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            if (conditions.ContainsKey("color") && !string.IsNullOrEmpty(conditions["color"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@color", conditions["color"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_clsno", "" + conditions["item_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_brand", "" + conditions["item_brand"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_supcust", "" + conditions["item_supcust"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }
            return paramsList;
        }


        #endregion
    }
}
