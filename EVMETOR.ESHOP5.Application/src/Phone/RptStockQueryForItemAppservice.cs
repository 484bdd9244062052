/*
 * Produces the SQL pieces a phone stock report needs to list stock per item: GetSqlString returns
 * a grouped SELECT over branch stock, GetSumSqlString the totals expression, GetParams the
 * SqlParameter values and GetDefaultSort the ordering. GetSqlString writes the operator's stock
 * rights, branch and trade type into the query text as literal '1'/'0' flags, then fills the
 * single {0} slot with AND clauses built from the search conditions, the branch scope and data
 * grants. Each @ placeholder it appends has a parameter in GetParams under the same
 * present-and-non-empty-after-Trim test, so the two methods must change together.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptStockQueryForItemAppservice : BasePhoneReportAppService<RptStockQueryForItemDTO>
    {
        #region 生成SQL
        /// <summary>
        /// The template must hold no curly braces other than {0}, because string.Format would read
        /// them as placeholders. Rights, branch numbers and trade type are spliced in as text, so
        /// the CASE branches are fixed before the query reaches the server; only the search filters
        /// use parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // In the template the main supplier name, cut to 14 characters, shows only when the
            // current branch's isSupVisible is '1'; '0' shows '****' and any other value gives
            // NULL. A null currentBranchNo becomes an empty string, and its quotes are doubled
            // before embedding.
            string strSql = "";

            // stock_qty is a plain sum for operator 1001. Otherwise a branch other than "0000" or
            // an area login sums quantities only with stockflag, else 0; a "0000" login decides
            // per row, e.g. stockflag true and otherflag false counts a '000001' row but adds 0
            // for a '0101' row. stock_amt uses avg_cost, except that with trade type "8" and no
            // otherflag, rows of branches whose trade_type is not '8' cost 0.
            var grantService = new OperGrantService();
            bool stockflag = grantService.HasStockRight(currentOperId);
            bool otherflag = grantService.HasOtherStockRight(currentOperId);

            // M gathers WHERE fragments, each starting with AND, so they chain after the fixed
            // conditions ahead of {0}. The jc join is never selected; it only keeps a row whose
            // stock_qty is 0 but whose summed limit_qty minus real_qty is not. With limit 10, real
            // 4 and item_qty 3, a combine_sta '4' part adds 6/3 = 2 to its combined item, while an
            // element row adds 6*3 = 18 to its part; item_qty 0 or less counts as 1.
            StringBuilder M = new StringBuilder();
            //是否出现成本
            strSql = @"                           
SELECT                        
item_no = s.item_no,item_name = LEFT(i.item_name,14),
supcust_name =
case (select isSupVisible from t_bd_branch_info where t_bd_branch_info.branch_no = '" + (currentBranchNo ?? "").Replace("'", "''") + @"') when '0' then '****'
when '1' then left(sup.sup_name,14)
end,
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
end,

stock_amt = SUM(s.stock_qty*(case when '" + (currentBranchTradeType == "8" && !otherflag ? "1" : "0") + @"' = '1' 
and info.trade_type <> '8'  then CONVERT(NUMERIC(16,4),0) else s.avg_cost end))
FROM t_im_branch_stock s with(nolock) 
LEFT JOIN
	 (
		 SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
		 (
		--普通管理库存的商品
			SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
			FROM t_rm_tend_luggage_info a WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b WHERE a.item_no = b.item_no)
			   and stock_flag='1' and sell_way='A'
			UNION ALL
			 
			--捆绑商品的成份商品
			SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
			FROM t_rm_tend_luggage_info a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no 
											LEFT JOIN t_bd_item_combsplit c ON b.item_no = c.item_no
											INNER JOIN t_bd_item_info d ON d.item_no = c.comb_item_no AND d.combine_sta = '1' where sell_way='A'
		UNION ALL
			
		--自动转货转为主商品								   
			SELECT a.branch_no, c.comb_item_no as item_no, (limit_qty - isnull(real_qty,0)) / (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
			FROM t_rm_tend_luggage_info a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no 
											LEFT JOIN t_bd_item_combsplit c ON b.item_no = c.item_no
											INNER JOIN t_bd_item_info d ON d.item_no = c.comb_item_no AND d.combine_sta = '4' where sell_way='A'
											 
		UNION ALL
											 
		--混售商品转化为成份商品库存
		SELECT a.branch_no, c.item_no as item_no, (limit_qty - isnull(real_qty,0)) * (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
			FROM t_rm_tend_luggage_info a INNER JOIN t_bd_item_element c ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4) where sell_way='A'
		) t
			GROUP by branch_no, item_no
	) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0

INNER JOIN t_bd_item_info i ON s.item_no = i.item_no
INNER JOIN t_bd_branch_info info ON info.branch_no=s.branch_no
left join t_bd_supcust_info sup on sup.supcust_no = i.main_supcust
WHERE 1=1 AND i.item_stock = '1'  AND (s.stock_qty <> 0 or jc.jcstock_qty <> 0) {0}
GROUP BY s.item_no,i.item_name,i.item_subno,i.item_rem,i.item_supcust,i.price,i.sale_price,sup.sup_name,
i.unit_no,i.item_size,i.item_clsno,i.item_brand,i.item_subname,i.purchase_spec,i.item_englishname " ;


      

            //搜索信息
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: GetParams turns "0101" into "0101%".
                M.Append(" AND s.branch_no LIKE @branch_no ");

            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Matches item number, sub number or name, or an item that is a part of a combined
                // item whose number matches, looked up under the row's first four branch
                // characters.
                M.Append(" AND (( s.item_no LIKE @search or EXISTS(SELECT 1 FROM t_bd_item_element e WHERE e.item_no = s.item_no and e.branch_no = left(s.branch_no,4) and e.comb_item_no LIKE @search) ) or i.item_subno LIKE @search or i.item_name LIKE @search )  ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Exact match, because GetParams adds no wildcard for this key.
                M.Append(" AND info.branch_clsno=@branch_clsno");//门店类型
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
            // grantbranch is spliced in without quotes, so it must already be SQL text: one value
            // in the store path, a comma list in the area path.
            string grantbranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 or a super grant skips branch scoping; in every other path an empty
            // grantbranch adds AND 1=2, which returns no rows.
            if (currentOperId != "1001" && Supergrant == false)
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        // A branch header sees branches whose branch_header equals grantbranch,
                        // plus grantbranch itself when its trade_type is '1'; other stores see
                        // only rows whose first four branch characters equal grantbranch.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            //增加委托门店 区域经理查看门店库存无数据问题
                            M.Append(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantbranch + " or (trade_type = '1' and branch_no =" + grantbranch + ") )");
                        }
                        else
                            M.Append(" AND left(s.branch_no,4)=" + grantbranch);
                    }
                    else
                        M.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && (isAreaLogin == true))
                {
                    // An area login at "0000" is held to the granted list, minus every branch with
                    // trade_type '1'.
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        M.Append(" AND left(s.branch_no,4) IN(" + grantbranch + ")");
                        M.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )"); // eh declude the commission not include
                    }
                    else
                        M.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Here grantbranch is only tested for emptiness; the filter drops branches
                    // with a header other than '0000' or with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantbranch))
                    {
                        M.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        M.Append(" AND 1=2");
                }

            }

            //库存查询数据权限
            bool projRole = base.IsProjectRole(currentOperId);
            Domain.Admin.Contract.DataRightType dataGrantType;
            string strGrantClass;
            // Data grants apply only when price data authorization is on or the operator has a
            // project role; then no grant means no rows, and a grant type other than Brand or
            // Category adds nothing.
            var dataAuthFlag = UsePriceDataAuthorization();
            // strGrantClass goes inside IN(...) as-is, so it must be a comma list of SQL literals.
            var isDatagrant = CheckDataGrant(currentOperId, out dataGrantType, out strGrantClass);
            if (dataAuthFlag || projRole)
            {
                if (isDatagrant)
                {
                    if (dataGrantType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // With brand_one_level_6bit set to "1" the whole brand code must be
                        // listed; otherwise its first two or first one characters must be, e.g.
                        // brand '0305' passes for entry '03'.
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
        /// Refers to the SELECT's stock_qty and stock_amt aliases, so renaming those columns breaks
        /// the totals.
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
                // Size 8 includes the added %, so at most seven characters of branch number reach
                // the pattern.
                paramsList.Add(new SqlParameter("@branch_no", "" + conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Contains pattern: "tea" becomes "%tea%", capped at 50 characters.
                paramsList.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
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


        protected override string GetDefaultSort()
        {
            return "item_no ASC";
        }
        #endregion
    }
}
