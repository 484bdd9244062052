/*
 * Builds SQL text and parameters for two phone reports: sales profit by branch and item class, and
 * stock totals by item class. GetSqlString adds a LIKE clause for each non-blank condition.
 * GetParams repeats the same non-blank test, so every placeholder named in the SQL gets a
 * parameter. Both services then append branch-scope filters chosen from the operator id, login
 * branch and area flag, and item filters from the operator's brand or class data grant. These AND
 * fragments fill the {0} slot of a fixed query, and each denied case appends AND 1=2 so it yields
 * zero rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Profit report with one row per branch class, branch, item class and supply mode, totalled
    /// from daily summary rows.
    /// </summary>
    public class RptProfitQueryForClsAppService : BasePhoneReportAppService<RptProfitQueryForClsDTO>
    {
        /// <summary>
        /// Returns the finished query: the inner aggregate gets its WHERE from the fragments
        /// appended below, and the outer select adds profit_rate on top of the aggregated columns.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder whereSql = new StringBuilder();

            // Net quantity is sold minus returned plus sent: 10 sold, 2 returned and 1 sent give
            // so_qty 9, and at cost_price 5 that is avg_cost_amt 45. Profit is net sales amount
            // minus that cost. profit_rate divides profit by so_amt and yields 0 when so_amt is 0,
            // so sales 200 and profit 50 give 0.25. The join drops summary rows whose three
            // quantities are all zero, and a NULL item_sup_flag is labelled as 'A'.
            sql = @" SELECT  
t.branch_clsno,t.branch_clsname,t.branch_no,t.branch_name,t.item_clsno,t.item_clsname,t.item_sup_flag as sale_way,
t.so_qty,t.so_amt,t.avg_cost_amt,t.avg_profit_amt,
profit_rate = (CASE t.so_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / t.so_amt END)
FROM    ( SELECT    
                    f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no AS branch_no ,
                    e.branch_name AS branch_name ,    
                    b.item_clsno AS item_clsno ,
                    c.item_clsname AS item_clsname ,                
                    ( CASE ISNULL(b.item_sup_flag, 'A') WHEN 'A' THEN '购销' WHEN 'C' THEN '联营' WHEN 'F' THEN '扣率代销' ELSE '代销' END ) AS item_sup_flag ,
                    SUM(a.pos_qty - a.pos_ret_qty + a.pos_send_qty) AS so_qty ,
                    SUM(a.pos_amt - a.pos_ret_amt) AS so_amt ,
                    SUM(( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_cost_amt ,
                    SUM(a.pos_amt - a.pos_ret_amt - ( a.pos_qty - a.pos_ret_qty + a.pos_send_qty ) * a.cost_price) AS avg_profit_amt                   
          FROM      t_da_jxc_daysum a
                    INNER JOIN t_bd_item_info b ON a.item_no = b.item_no AND ( a.pos_qty <> 0 OR a.pos_ret_qty <> 0 OR a.pos_send_qty <> 0 )
                    INNER JOIN t_bd_item_cls c ON b.item_clsno = c.item_clsno
                    INNER JOIN t_bd_item_brand d ON b.item_brand = d.item_brand
                    INNER JOIN t_bd_branch_info e ON a.branch_no = e.branch_no  
                    INNER JOIN t_bd_branch_area f on f.branch_clsno = e.branch_clsno                              
          {0}
          GROUP BY  f.branch_clsno,
                    f.branch_clsname,
                    a.branch_no ,
                    e.branch_name ,            
                    b.item_clsno ,
                    c.item_clsname ,       
                    b.item_sup_flag                   
        ) t  ";
            // Keep this test identical to the one in GetParams; otherwise the query names
            // @branch_no with nothing bound, or a parameter is sent that the SQL never uses.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no LIKE @branch_no ");
            }

            // Fetched for every operator, though the filters below use it only when the operator
            // is not "1001".
            string grantBranch = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips the whole branch-scope block and sees all branches.
            if (currentOperId != "1001")
            {
                //非1001和admin时
                if (currentBranchNo != "0000")
                {
                    // An empty grant means no permitted branch, so AND 1=2 returns nothing.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //非总部
                        //当前登录组织机构是门店，只能显示本门店数据不能看到其它组织机构数据。
                        //当前登录组织机构是配送中心（branch_header = '8888'），可以看到直营店的数据。
                        //以前是只写了like 但这会造成bug 如 like '8001'出现  '8001' '8010'的数据
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranch is inserted as given, without added quotes. Rows are
                            // kept when their four-character branch prefix belongs to a branch
                            // whose branch_header equals grantBranch, or is grantBranch itself
                            // with trade_type '1'.
                            whereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // Other login branches see only rows whose first four characters equal
                            // grantBranch.
                            whereSql.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // No granted branch for a non-"0000" login, so the report is empty.
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //否则如果是区域经理且当前机构是总部，只能看到授权范围的直营店数据
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Area login at "0000": keep the granted prefixes, then the next line
                        // removes any that are trade_type '1' branches.
                        whereSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        whereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //如果是总部，那么只能看到非直营店的数据（但也要看到总部的）
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // At "0000" without area login, grantBranch is only tested for emptiness
                        // and is not used in the SQL. The filter drops prefixes listed as branches
                        // with a header other than "0000" or with trade_type '1'.
                        whereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }

            //区分是否为项目角色
            bool isProjectObj = base.IsProjectRole(currentOperId);

            #region 价格查看权限
            DataRightType dataRight;
            string dataInConditioin = "";
            bool isUsePath = this.UsePriceDataAuthorization();
            //字典编码 存储的权限码
            bool hasPrice = CheckDataGrant(currentOperId, out dataRight, out dataInConditioin);
            // The item filter is applied when UsePriceDataAuthorization is on or the operator has
            // a project role. If neither holds, no item restriction is added, whatever
            // CheckDataGrant returned.
            if (isUsePath || isProjectObj)
            {
                if (hasPrice)
                {
                    //根据查询类型验证编码还是品牌的权限
                    //商品大类
                    if (dataRight == DataRightType.Brand)
                    {
                        // Read with "0" as the default, so an unset value leads to the
                        // prefix-based match below.
                        string brandVal = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        //newretail 是根据品牌验证权限
                        if (brandVal == "1")
                        {
                            // Exact match of the full brand code against the granted list.
                            whereSql.AppendFormat(" AND (b.item_brand IN({0})) ", dataInConditioin);
                        }
                        else
                        {
                            // Compares the first two and the first character of the brand with the
                            // list, so a granted '1' covers brands starting '1' and a granted '12'
                            // covers brands starting '12'.
                            whereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataInConditioin);
                        }
                    }
                    else if (dataRight == DataRightType.Cls)
                    {
                        //按商品类目验证权限 newretial
                        whereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataInConditioin);
                    }
                }
                else
                {
                    // Authorization is in force but there is no grant, so no rows are returned.
                    whereSql.Append(" AND 1=2");
                }
            }
            #endregion

            // With no fragments the placeholder becomes empty and the inner query has no WHERE.
            // With fragments, e.g. " AND a.branch_no LIKE @branch_no ", it becomes " WHERE 1=1
            // AND a.branch_no LIKE @branch_no "; the 1=1 lets every fragment start with AND.
            string whereCondition = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            // string.Format works here because {0} is the only brace pair in the query text.
            string resultSql = string.Format(sql, whereCondition);

            return resultSql;
        }

        /// <summary>
        /// Branch codes of up to four characters are used as given. Longer codes
        /// are cut to four, so "80012" becomes "8001%" and matches every sub-branch of 8001.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            // Same non-blank test as GetSqlString; the trimmed value is read again here.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branchNo = conditions["branch_no"].ToObject<string>().Trim();
                // Size 8 leaves room for at most four characters plus the trailing %.
                paras.Add(new SqlParameter("@branch_no", (branchNo.Length > 4 ? branchNo.Substring(0, 4) : branchNo) + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            return paras;
        }

        /// <summary>
        /// Empty string: this report supplies no default ordering column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Stock report with one row per item class, summing branch stock; the quantity columns are
    /// gated by the operator's stock-view rights.
    /// </summary>
    public class RptStockQueryForClsAppService : BasePhoneReportAppService<RptStockQueryForClsDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            // Area logins take the '1' arm of the SQL CASE below, and other logins take the '0'
            // arm.
            string isShowAny = isAreaLogin == true ? "1" : "0";
            //是否能查看所有(1001,admin)的库存数量
            OperGrantService ogs = new OperGrantService();
            // HasStockRight gates quantities at the login branch, or at every branch for area
            // logins; HasOtherStockRight gates quantities at other branches.
            bool hasStockright = ogs.HasStockRight(currentOperId);
            bool hasOtherStocRight = ogs.HasOtherStockRight(currentOperId);

            string _hasStockRight = hasStockright ? "1" : "0";
            string _hasOtherStockRight = hasOtherStocRight ? "1" : "0";

            // Doubling single quotes lets these values sit inside SQL string literals, so O'K is
            // written as 'O''K'. A null becomes an empty literal.
            string operIdSql = (currentOperId ?? "").Replace("'", "''");
            string branchNoSql = (currentBranchNo ?? "").Replace("'", "''");

            StringBuilder whereSql = new StringBuilder();

            // The rights are written in as constant literals, so each CASE arm is fixed per query.
            // Take a non-"1001" operator on a non-area login with stock right '1' and other right
            // '0': rows whose branch prefix equals the login branch add stock_qty, and all others
            // add 0. Operator "1001" sums everything. large_qty applies the same gates but divides
            // by purchase_spec when it is above 0 and not 1, so 24 units at purchase_spec 12 give
            // 2.0000. jcstock_qty sums limit_qty minus real_qty, scaled by component item_qty and
            // credited to the combined item.
            sql = @" 
SELECT
item_clsno = i.item_clsno,                         
item_clsname = c.item_clsname,
stock_qty = 
case when '" + operIdSql + @"' <> '1001' 
then
    case '" + isShowAny + @"'
    when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
    then	   --库存数量(1001和操作员)             
		sum(
			case '" + _hasStockRight + @"'  
				when '1' 
				then s.stock_qty 
				when '0' then 0 
			end )                         
    when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
    then      --库存数量(1001和操作员) (其它用户 自营店)   
        sum(case 
			when left(s.branch_no,4) = '" + branchNoSql + @"'
			then  
				case '" + _hasStockRight + @"'  
					when '1' then s.stock_qty 
					when '0' then 0 
				end 
			else   
				case '" + _hasOtherStockRight + @"' 
					when '1' then s.stock_qty 
					when '0' then 0 
				end 
			end)
    end
else sum(s.stock_qty)
end, 
stock_amt = SUM(s.stock_qty*s.avg_cost),   
nottax_amt = SUM((s.stock_qty*s.avg_cost)/(1+isnull(i.purchase_tax,0))),                     
large_qty = 
	case when '" + operIdSql + @"' <> '1001' then
		case '" + isShowAny + @"'
		when '1'	--不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
		then	    --库存数量(1001和操作员)             
			sum(case '" + _hasStockRight + @"'  
					when '1' then 
						(CASE 
							WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 
							THEN s.stock_qty 
							ELSE 
							CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) 
						END)
					when '0' 
					then 0 
				end )                        
		when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
		then      --库存数量(1001和操作员) (其它用户 自营店)   
			sum(case when left(s.branch_no,4) = '" + branchNoSql + @"'
				then  
					case '" + _hasStockRight + @"'   
						when '1' 
						then 
							(CASE 
								WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 
								THEN s.stock_qty
								ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) 
							END) 
						when '0' 
						then 0 
					end 
				else   
					case '" + _hasOtherStockRight + @"' 
						when '1' 
						then (CASE 
								WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 
								THEN s.stock_qty 
								ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) 
							END)
						when '0' 
						then 0 
					end 
				end )
		end
	else 
		sum(CASE 
				WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 
				THEN s.stock_qty 
				ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) 
			END)
	end,
jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),
jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),stpos_amt = 0.0000, on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0)  FROM t_im_branch_stock s 
INNER JOIN t_bd_item_info i ON i.item_no = s.item_no AND i.item_stock = '1'
INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_header,trade_type,branch_clsno,branch_name from t_bd_branch_info where trade_type <> '5' ) info ON  s.branch_no like info.branch_no+'%'  
INNER JOIN (select rtrim(ltrim(branch_no)) as branch_no,branch_clsno,branch_name from t_bd_branch_info where (trade_type = '5' OR trade_type = '6') ) bc ON s.branch_no = bc.branch_no     
LEFT JOIN ( 
                SELECT branch_no,
					isnull(tr1.comb_item_no,t_rm_tend_luggage_info.item_no) as item_no,  
					SUM((limit_qty-ISNULL(real_qty,0))*isnull(tr1.item_qty,1)) AS jcstock_qty
				FROM t_rm_tend_luggage_info
				left join 
                (select comb_item_no,tc.item_no,tc.item_qty from t_bd_item_info ti join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no where ti.combine_sta='4') as tr1
                on t_rm_tend_luggage_info.item_no=tr1.item_no 
				WHERE stock_flag='1' and sell_way='A'
				GROUP BY branch_no,isnull(tr1.comb_item_no,t_rm_tend_luggage_info.item_no)
            ) jc ON jc.branch_no = s.branch_no AND jc.item_no = s.item_no                   
LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand   
WHERE 1=1 AND i.sale_flag <> 2 {0}
GROUP BY i.item_clsno,c.item_clsname 
                ";
            // Each condition here has a matching parameter in GetParams under the same non-blank
            // test.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND s.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // AppendFormat with no arguments just appends the text.
                whereSql.AppendFormat(" AND i.item_clsno LIKE @item_clsno ");
            }

            if (conditions.ContainsKey("season") && !string.IsNullOrEmpty(conditions["season"].ToObject<string>().Trim()))
            {
                whereSql.AppendFormat(" AND i.season_no LIKE @season ");
            }

            if (conditions.ContainsKey("brand") && !string.IsNullOrEmpty(conditions["brand"].ToObject<string>().Trim()))
            {
                whereSql.AppendFormat(" AND i.item_brand LIKE @brand ");
            }

            #region 权限控制
            // Operators with the super grant skip the branch-scope block, as "1001" does.
            bool hasGrant = _grantSrv.SuperGrant_flag(currentOperId);
            string grantBranch = base.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001" && !hasGrant)
            {
                //非1001和admin时
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        //非总部
                        //当前登录组织机构是门店，只能显示本门店数据不能看到其它组织机构数据。
                        //当前登录组织机构是配送中心（branch_header = '8888'），可以看到直营店的数据。
                        //以前是只写了like 但这会造成bug 如 like '8001'出现  '8001' '8010'的数据
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Same branch-scope rules as the profit report, applied to
                            // s.branch_no.
                            whereSql.Append(" AND left(s.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereSql.Append(" AND left(s.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //否则如果是区域经理且当前机构是总部，只能看到授权范围的直营店数据
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereSql.Append(" AND left(s.branch_no,4) IN(" + grantBranch + ")");
                        whereSql.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //如果是总部，那么只能看到非直营店的数据（但也要看到总部的）
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereSql.Append(" AND left(s.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereSql.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 价格查看权限
            DataRightType dataRight;
            string dataInConditioin = "";
            bool isUsePath = this.UsePriceDataAuthorization();
            //字典编码 存储的权限码
            bool hasPrice = CheckDataGrant(currentOperId, out dataRight, out dataInConditioin);
            // Unlike the profit report, a project role alone does not turn this filter on.
            if (isUsePath)
            {
                if (hasPrice)
                {
                    //根据查询类型验证编码还是品牌的权限
                    //商品大类
                    if (dataRight == DataRightType.Brand)
                    {
                        string brandVal = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        //newretail 是根据品牌验证权限
                        if (brandVal == "1")
                        {
                            whereSql.AppendFormat(" AND (i.item_brand IN({0})) ", dataInConditioin);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataInConditioin);
                        }
                    }
                    else if (dataRight == DataRightType.Cls)
                    {
                        //按商品类目验证权限 newretial
                        whereSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataInConditioin);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }
            #endregion

            // The query already has WHERE 1=1 and the sale_flag test, so the fragments are
            // inserted as they are. An empty builder leaves only those two conditions.
            string resultSql = string.Format(sql, whereSql);

            return resultSql;
        }

        /// <summary>
        /// Select-list fragment that totals the stock_amt and stock_qty output columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_amt) as stock_amt,SUM(stock_qty) AS stock_qty";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Unlike the profit report, the whole trimmed value is kept before the %, so
                // "80012" matches only branch numbers starting with 80012.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item class matches as a prefix through the appended %.
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.NVarChar, Size = 20 });
            }

            if (conditions.ContainsKey("season") && !string.IsNullOrEmpty(conditions["season"].ToObject<string>().Trim()))
            {
                // No % is added for season or brand, so these match the value as given, with only
                // the wildcards the caller supplies.
                paras.Add(new SqlParameter("@season", conditions["season"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.NVarChar, Size = 20 });
            }

            if (conditions.ContainsKey("brand") && !string.IsNullOrEmpty(conditions["brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@brand", conditions["brand"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.NVarChar, Size = 20 });
            }

            return paras;
        }

        /// <summary>
        /// Largest stock value first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "stock_amt desc";
        }
    }
}
