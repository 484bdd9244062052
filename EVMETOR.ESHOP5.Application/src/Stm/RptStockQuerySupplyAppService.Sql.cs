/*
 * Builds the T-SQL and the SqlParameter list for a stock report that sums branch stock per main
 * supplier of each item. GetSqlString assembles a grouped SELECT over t_im_branch_stock, joined to
 * a derived quantity set (jc), item and branch info, branch prices and, when enabled, quantities
 * from sheets in transit. It leaves {0} for the WHERE clause and {1} for the supplier-name
 * expression, and fills both at the end with string.Format. GetParams reads the same conditions
 * dictionary to supply every @name the WHERE clause uses. GetSumSqlString totals the output
 * columns by alias, and GetDefaultSort orders by supcust_no.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQuerySupplyAppService : BaseReportAppService<RptStockQuerySupplyDTO>
    {

        /// <summary>库存查询查询汇总SQL</summary>
        /// <param name="conditions">条件</param>
        /// <returns> 查询汇总SQL</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // Holds the SELECT template, which still contains the {0} and {1} placeholders, until
            // the final string.Format near the end of the method.
            string sql = "";
            // Decides what the sup_name column shows. When true it is a lookup of the supplier
            // name; when false it is the literal '****'.
            bool costVisible = false;
            //是否能看进货价
            BranchService branchSrv = new BranchService();
            // The flag turns on for branch "0000" without asking BranchService, or for any branch
            // whose GetIsSupVisible setting returns "1".
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                costVisible = true;
            }
            // These flags are kept as "0"/"1" strings because they are pasted as literals into the
            // SQL CASE expressions below, which compare them with '1' and '0'.
            string stockVisible = "0";  //看库存数量（同区域、下级）
            string otherStockVisible = "0";//看库存数量（同区域、下级）
            string areaStockVisible = "0";//0表示库存加总，区域经理看到全区数据表示库存分看
            string currentBranch = currentBranchNo;
            string currentOper = currentOperId;

            // "1" picks the CASE branch that masks every stock row by stockVisible alone. "0"
            // picks the branch that compares each row's branch with the current branch.
            areaStockVisible = isAreaLogin ? "1" : "0";

            OperGrantService grantSrv = new OperGrantService();
            // The two rights separately control the quantities shown for the operator's own branch
            // rows and for all other rows.
            bool stockRight = grantSrv.HasStockRight(currentOper);    //库存数量
            bool otherStockRight = grantSrv.HasOtherStockRight(currentOper);   //其它库存数量（对应系统菜单参数 Look_Other_Stock）

            if (stockRight)
            {
                stockVisible = "1";
            }

            if (otherStockRight)
            {
                otherStockVisible = "1";
            }

            // When this setting is "1", the on_the_way_qty and sum_stock_qty columns are computed
            // and the OTW join is added. For any other value both columns are returned as zero.
            string isCalOnthewayStock = sysSetSrv.GetSystemValByVarId("add_onthewaystock", "0");
            int onthewayDay;
            // A positive setting is negated so it can serve as the DATEADD day offset. For
            // example, "30" gives -30, a window of the last 30 days. A value of "0", a negative
            // value or text that does not parse falls back to -14.
            if (int.TryParse(sysSetSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out onthewayDay) && onthewayDay > 0)
            {
                onthewayDay = -onthewayDay;
            }
            else
            {
                onthewayDay = -14;
            }

            // The value is fixed at "1" in this method, so the price branches below take the path
            // with the t_pc_branch_price join and the SUM of stock_qty*sale_price.
            string isShowPrice = "1";//查看牌价

            // This text is appended right after the branch-info INNER JOIN, so it becomes part of
            // that join's ON condition, which is why it starts with AND.
            string strCondFranchise = "\n";
            //只赋值看下级加盟店的库存数量(0 总部和直营处看所有的加盟店,1  总部和直营处看自己）
            if (sysSetSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                // With Look_Franchise_Stock at "0", two cases add a restriction. A branch whose
                // trade type is neither "8" nor "0" loses all trade type '8' rows. A trade type
                // "8" branch sees only trade type '8' rows of its own branch. Trade type "0" gets
                // no restriction here.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0")
                {
                    strCondFranchise = "\n AND info.trade_type <> '8' \n";
                }

                if (currentBranchTradeType == "8")
                {
                    strCondFranchise = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            #region 查询汇总SQL
            StringBuilder baseSql = new StringBuilder();
            // The quantity columns are masked but the amount columns are not. For operator '1001'
            // stock_qty is a plain sum. Otherwise, on an area login each row counts only if
            // stockVisible is '1'. On any other login, a row whose first four branch characters
            // equal the current branch counts under stockVisible and every other row counts under
            // otherStockVisible. nottax_amt divides the cost value by 1+purchase_tax. large_qty
            // divides by purchase_spec unless that spec is 1 or ≤0; for example, 25 units with a
            // spec of 12 give 2.0833.
            baseSql.Append(@"                                        
                    SELECT
                    supcust_no = i.main_supcust,                         
                    sup_name ={1},                             

                    stock_qty = 
                    case when '" + currentOper + @"' <> '1001' then
                        case '" + areaStockVisible + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + stockVisible + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + stockVisible + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + otherStockVisible + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end,                        

                    stock_amt = SUM(s.stock_qty*s.avg_cost),   
                    nottax_amt = SUM((s.stock_qty*s.avg_cost)/(1+isnull(i.purchase_tax,0))),                     
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                    case when '" + currentOper + @"' <> '1001' then
                        case '" + areaStockVisible + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + stockVisible + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + stockVisible + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + otherStockVisible + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,
                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");
            // stpos_amt values stock at the branch sale price from alias p, which is joined
            // further down only on this same condition.
            if (isShowPrice == "1")
            {
                baseSql.Append(@"stpos_amt = SUM(s.stock_qty*p.sale_price),");
            }
            else
            {
                baseSql.Append(@"stpos_amt = 0.0000,");
            }
            if (isCalOnthewayStock == "1")
            {
                // sum_stock_qty applies the same masking as stock_qty, but in-transit quantity is
                // added even when the stock part is masked. For example, with stockVisible '0',
                // stock 10 and 4 in transit, the row contributes 4. In the area branch the CASE
                // wraps the SUM, while elsewhere it sits inside the SUM.
                baseSql.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + currentOper + @"' <> '1001' then
                        case '" + areaStockVisible + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + stockVisible + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + stockVisible + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + otherStockVisible + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end      ");
            }
            else
            {
                // Zero columns typed NUMERIC(16,4) keep the result shape the same, so
                // GetSumSqlString can still sum on_the_way_qty and sum_stock_qty.
                baseSql.Append(@" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }
            // jc totals limit_qty minus real_qty (missing real_qty taken as 0) per branch and item
            // from four sources. The first is items not in t_bd_item_combsplit. The second is
            // combsplit items whose combined item has combine_sta '1'. The third moves the
            // quantity to the combined item, divided by item_qty, when combine_sta is '4'. The
            // fourth moves it to element items, multiplied by item_qty. For example, limit 10,
            // real 4 and item_qty 3 give 2 in the third case and 18 in the fourth. An item_qty of
            // zero or less counts as 1. Only nonzero totals join.
            baseSql.Append(@" FROM t_im_branch_stock s  with(nolock) 
                    LEFT JOIN
						 (
							 SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
							 (
								--普通管理库存的商品
								 SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
								   FROM t_rm_tend_luggage_info a WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b WHERE a.item_no = b.item_no)
								   
								 UNION ALL
								 
								 --捆绑商品的成份商品
								  SELECT a.branch_no, a.item_no, limit_qty - isnull(real_qty,0) as jcqty
								   FROM t_rm_tend_luggage_info a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no 
																 LEFT JOIN t_bd_item_combsplit c ON b.item_no = c.item_no
																 INNER JOIN t_bd_item_info d ON d.item_no = c.comb_item_no AND d.combine_sta = '1'
								UNION ALL
								
								--自动转货转为主商品							   
								 SELECT a.branch_no, c.comb_item_no as item_no, (limit_qty - isnull(real_qty,0)) / (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
								   FROM t_rm_tend_luggage_info a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no 
																 LEFT JOIN t_bd_item_combsplit c ON b.item_no = c.item_no
								
																 INNER JOIN t_bd_item_info d ON d.item_no = c.comb_item_no AND d.combine_sta = '4'
																 
								UNION ALL
																 
								--混售商品转化为成份商品库存
								SELECT a.branch_no, c.item_no as item_no, (limit_qty - isnull(real_qty,0)) * (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
								   FROM t_rm_tend_luggage_info a INNER JOIN t_bd_item_element c ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4)
								) t
								GROUP by branch_no, item_no
						) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0
                       INNER JOIN t_bd_item_info i ON s.item_no = i.item_no
					   INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4) ");

            // This must come straight after the info join and before the next JOIN keyword so that
            // it stays inside that ON clause.
            baseSql.Append(strCondFranchise);
            if (isShowPrice == "1")
            {
                // Being an INNER JOIN, it drops every stock row that has no price row for that
                // branch and item. The stock totals therefore cover only priced items.
                baseSql.Append(" INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");
            }
            baseSql.Append(@"                
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand ");

            // This join refers to p, so it depends on the price join above having been appended.
            // The rm_counter filter tests o.counter_id from this join.
            baseSql.Append(" left join t_rm_counter o on p.counter_id=o.counter_id ");

            // AppendFormat consumes {0} here with onthewayDay. For example, -14 becomes
            // DATEADD(day, -14, GETDATE()). The {0} appended next therefore stays free for the
            // WHERE clause, and any brace written into the SQL text must be doubled because the
            // whole text passes through string.Format again.
            if (isCalOnthewayStock == "1")
            {
                // DO sheets are keyed on the full receiving branch. MD sheets with db_no '-' are
                // keyed on its first four characters. Both are matched against the four-character
                // info.branch_no, on one stock row (the lowest branch_no) of it. Only approved sheets with order_status 0 or 3 inside the day
                // window count, and each line adds qty less qty2, with a missing qty2 taken as 0.
                baseSql.AppendFormat(@" LEFT JOIN (
  SELECT t.d_branch_no, t.item_no, SUM(t.on_the_way_qty) AS on_the_way_qty
  FROM (
    SELECT a.d_branch_no, b.item_no, SUM(qty - ISNULL(qty2, 0)) AS on_the_way_qty
    FROM t_im_sheet_master a WITH(NOLOCK)
    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
    WHERE a.trans_no = 'DO' AND a.approve_flag = '1' AND a.order_status IN ('0', '3')
    AND a.work_date >= DATEADD(day, {0}, GETDATE())
    GROUP BY a.d_branch_no, b.item_no
    UNION ALL
    SELECT LEFT(a.d_branch_no, 4) AS d_branch_no, b.item_no, SUM(qty - ISNULL(qty2, 0)) AS on_the_way_qty
    FROM t_im_sheet_master a WITH(NOLOCK)
    INNER JOIN t_im_sheet_barcode_qty b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
    WHERE a.trans_no = 'MD' AND a.db_no = '-' AND a.approve_flag = '1'
    AND a.order_status IN ('0', '3')
    AND a.work_date >= DATEADD(day, {0}, GETDATE())
    GROUP BY LEFT(a.d_branch_no, 4), b.item_no ) t
  GROUP BY t.d_branch_no, t.item_no
) OTW ON info.branch_no = OTW.d_branch_no AND s.item_no = OTW.item_no
  AND s.branch_no = (SELECT MIN(x.branch_no) FROM t_im_branch_stock x WITH(NOLOCK) WHERE x.item_no = s.item_no AND LEFT(x.branch_no, 4) = info.branch_no)
", onthewayDay);
            }

            // {0} receives the whole WHERE clause. The correlated supplier-name lookup in {1} is
            // valid under this GROUP BY because it refers only to the grouped column
            // i.main_supcust.
            baseSql.Append(@"{0}
GROUP BY i.main_supcust ");

            sql = baseSql.ToString();
            #endregion

            #region 查询过滤条件SQL
            // Each fragment starts with AND because the clause is appended after WHERE 1=1. The
            // parameter names used here must match those GetParams creates from the same keys.
            StringBuilder baseQueryCondition = new StringBuilder();

            // A key counts only when it is present and its trimmed text is non-empty. The same
            // test is repeated in GetParams, so a parameter exists exactly when its fragment is
            // added.
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(
               conditions["rm_counter"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND o.counter_id LIKE @rm_counter");
            }

            // year_no becomes a prefix match because GetParams appends % to the value. season_id,
            // tested next, is passed without % and compared with =.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(
               conditions["year_no"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND  i.year_no like @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(
               conditions["season_id"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND  i.season_no = @season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(
               conditions["online_year"].ToObject<string>().Trim()))
            {
                // The new-product date is formatted with style 23 (yyyy-mm-dd) and compared by
                // LIKE. GetParams passes the value without %, so it matches the whole date text
                // unless the caller supplies wildcards.
                baseQueryCondition.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }

            // GetParams appends %, so for example "01" keeps every stock row whose branch_no
            // starts with "01".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(
                conditions["branch_no"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND s.branch_no LIKE @branch_no");
            }
            // The ISNULL turns a missing class into '', so a branch with no class fails any
            // non-empty prefix pattern.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(
                conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(
               conditions["branch_no"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND s.branch_no LIKE @branch_no");
            }

            // The same setting is read again in GetParams. Both reads have to agree, because it
            // switches between a literal OR list in the SQL and a parameter with a % suffix.
            string itemClsNoManySel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(
               conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The value is split on ';' and each part becomes a prefix LIKE with its quotes
                // doubled, joined by OR. For example, "01;02" gives ( i.item_clsno like '01%' or
                // i.item_clsno like '02%'). A trailing ';' yields an empty part whose like '%'
                // matches every class.
                if (itemClsNoManySel == "1")        //库存查询中类库存定制“同系列查询”
                {
                    string itemClsNo = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] itemArray = itemClsNo.Split(';');
                    string itemArNo = "";
                    if (itemArray != null && itemArray.Length > 0)
                    {
                        for (int i = 0; i < itemArray.Length; i++)
                        {
                            if (i == 0)
                            {
                                itemArNo += " i.item_clsno like '" + itemArray[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                itemArNo += "  or i.item_clsno like '" + itemArray[i].Replace("'", "''") + "%'";
                            }
                        }
                    }
                    baseQueryCondition.Append(" AND ( " + itemArNo + ") ");
                }
                else
                {
                    baseQueryCondition.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(
                conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The multi-select setting is checked first and takes precedence. Only without it
                // does brand_one_level_6bit = "1" switch to an exact match. Otherwise the brand is
                // a prefix match.
                string itemBrand6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (itemClsNoManySel == "1")        //库存查询中类库存定制“同系列查询”
                {
                    string itemBran = conditions["item_brand"].ToObject<string>().Trim();
                    string[] itemArray = itemBran.Split(';');
                    string itemArNo = "";
                    if (itemArray != null && itemArray.Length > 0)
                    {
                        for (int i = 0; i < itemArray.Length; i++)
                        {
                            if (i == 0)
                            {
                                itemArNo += " i.item_brand like '" + itemArray[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                itemArNo += "  or i.item_brand like '" + itemArray[i].Replace("'", "''") + "%'";
                            }
                        }
                    }
                    baseQueryCondition.Append(" AND ( " + itemArNo + ") ");
                }
                //6位品牌一级也是等于
                else if (itemBrand6 == "1")
                {
                    baseQueryCondition.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    baseQueryCondition.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(
                conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(
            conditions["item_no"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND ( s.item_no LIKE @item_no   )");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(
            conditions["item_subno"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.item_subno LIKE @item_subno");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(
            conditions["supcust_no"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(
            conditions["item_rem"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(
            conditions["item_name"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(
            conditions["item_supcust"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            // Here the untrimmed text is checked, then the value is converted to a decimal. The
            // filter applies to each branch-stock row before GROUP BY, so rows under the limit are
            // kept and summed, not supplier totals.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(
                conditions["stock_less"].ToObject<string>()))
            {
                decimal? itemQrt = conditions["stock_less"].ToObject<decimal?>();
                if (itemQrt != null)
                {
                    baseQueryCondition.Append(" AND s.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(
                conditions["stock_more"].ToObject<string>()))
            {
                decimal? itemQrt = conditions["stock_more"].ToObject<decimal?>();
                if (itemQrt != null)
                {
                    baseQueryCondition.Append(" AND s.stock_qty > @stock_more");
                }
            }

            // With only_validStock true, zero-stock rows are left out of every sum. A value of
            // false, or a missing key, adds nothing.
            if (conditions.ContainsKey("only_validStock") &&
                  conditions["only_validStock"].ToObject<bool>())
            {
                baseQueryCondition.Append(" AND s.stock_qty <> 0");
            }
            // The filter applies only when the key is present and false. A true value, or a
            // missing key, keeps items whose sale_flag is 2.
            if (conditions.ContainsKey("obsolete_item") &&
                  !conditions["obsolete_item"].ToObject<bool>())
            {
                baseQueryCondition.Append(" AND p.sale_flag <> 2");
            }

            // The key fabric_id maps to parameter @fabric_no and pricefea_id maps to
            // @price_property. GetParams uses the same mapping, and a rename on either side must
            // be matched on the other.
            if (conditions.ContainsKey("fabric_id") &&
                   !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.fabric_no = @fabric_no ");
            }
            if (conditions.ContainsKey("pricefea_id") &&
                  !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.price_property = @price_property ");
            }
            if (conditions.ContainsKey("age_id") &&
                !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                baseQueryCondition.Append(" AND i.age_id = @age_id ");
            }
            #region 数据权限，总部处理

            // Operator '1001' and any operator with the super grant skip the branch restrictions
            // below. The brand and class rights further down still apply to them.
            bool isSuperFlag = _grantSrv.SuperGrant_flag(currentOperId);
            //是否能查看他店库存（对应系统菜单参数 Look_Other_Stock）
            bool lookOtherStock = (sysSetSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1");

            if (currentOperId != "1001" && !isSuperFlag) //1001或者具有超级访问权限的用户不受数据权限控制
            {
                // The returned text is inserted directly into IN(...). It is used only for an area
                // login without Look_Other_Stock.
                string branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

                #region 判断总部操作员是否直属机构
                // The branches are tried in order: area login, branch "0000", a branch that heads
                // other branches, Look_Other_Stock, and finally the operator's own branch only.
                if (isAreaLogin)
                {
                    //区域经理
                    if (!lookOtherStock)
                    {
                        baseQueryCondition.Append(" AND info.branch_no IN(" + branch
                            + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        baseQueryCondition.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch "0000" sees every branch whose branch_header is '0000', except those
                    // of trade_type '1'.
                    baseQueryCondition.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A heading branch sees the branches it heads, plus itself when its own
                    // trade_type is '1'.
                    baseQueryCondition.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo
                                                                                           + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                }
                else if (lookOtherStock)
                {
                    // The operator sees branches of other trade types than '1' in one of two
                    // cases. If the current branch's header is '0000', that is every branch except
                    // '0000'. Otherwise it is the branches that share the current branch's header.
                    baseQueryCondition.Append($@" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='{ currentBranchNo }') and info.branch_no!='0000' and info.trade_type!='1' ) or
                                    (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='{ currentBranchNo }')))");
                }
                else
                {
                    baseQueryCondition.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                }

                #endregion
            }

            #endregion

            #region 品牌类别权限
            // These rights apply only when UsePriceDataAuthorization is on. CheckDataGrant returns
            // whether a grant exists, its type, and authInfo, a ready-made list that is inserted
            // into IN(...).
            bool dataRightsFlag = UsePriceDataAuthorization();//是否定制了权限
            DataRightType operRightType = DataRightType.AllAuthority;
            string authInfo = "";
            bool IsDatagrant = CheckDataGrant(currentOperId, out operRightType, out authInfo);
            if (dataRightsFlag)
            {
                if (IsDatagrant)
                {
                    if (operRightType == DataRightType.BrandAuthority)
                    {
                        string itemBrand6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (itemBrand6Bit == "1")
                        {
                            // With 6-digit brands the whole brand code is matched against the
                            // list. Otherwise the first one or two characters are matched, so a
                            // list entry '1' admits every brand starting with 1.
                            baseQueryCondition.AppendFormat(" AND (b.item_brand IN({0})) ", authInfo);
                        }
                        else
                        {
                            // b comes from a LEFT JOIN. An item without a row in t_bd_item_brand
                            // has a NULL b.item_brand, so it fails this test and drops out.
                            baseQueryCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authInfo);
                        }
                    }
                    else if (operRightType == DataRightType.ClassAuthority)
                    {
                        // The class right works the same way on the first one or two characters of
                        // c.item_clsno. A missing class row leaves c NULL and excludes the item.
                        baseQueryCondition.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", authInfo);
                    }
                }
                else
                {
                    // With custom rights enabled, an operator who has no grant gets 1=2, which
                    // returns no rows at all.
                    baseQueryCondition.Append(" AND 1=2");
                }
            }
            #endregion

            // The WHERE always starts with 1=1 and the item_stock = '1' test, so every appended
            // condition can begin
            // with AND.
            string query = string.Format(" WHERE 1=1 " + " AND i.item_stock = '1' " + " {0}", baseQueryCondition.ToString());
            // The first format argument fills {0} with the WHERE clause and the second fills {1}
            // with the supplier-name expression. When a visible supplier has no row flagged 'S',
            // ISNULL puts the fixed fallback text in its place.
            string retSQL = string.Format(sql, query, (costVisible ? @"ISNULL( (SELECT sup_name FROM dbo.t_bd_supcust_info WHERE supcust_no=i.main_supcust " +
                                                                              " AND supcust_flag = 'S'),'异常供应商')"
                                                  : "'****'"));

            #endregion

            // The returned text still contains @name placeholders. It can only run together with
            // the list built by GetParams for the same conditions.
            return retSQL;
        }

        /// <summary>
        /// Each entry sums a column alias produced by GetSqlString. Adding or renaming an output
        /// column there needs the matching change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }


        /// <summary>构建查询库存的通用参数</summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Each parameter is added under the same key test as its WHERE fragment in
            // GetSqlString, so no @name is referenced without a value.
            List<SqlParameter> parList = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(
                conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE test on s.branch_no into a prefix match.
                parList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            string itemClsNoManySel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(
                conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (itemClsNoManySel == "1")        //库存查询中类库存定制“同系列查询”
                {
                    // In multi-select mode the OR list in GetSqlString carries the values itself.
                    // This parameter is added with the raw text and no %.
                    parList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    parList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(
                conditions["item_brand"].ToObject<string>().Trim()))
            {
                string itemBrand6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (itemClsNoManySel == "1")        //库存查询中类库存定制“同系列查询”
                {
                    // A raw value is used both in multi-select mode and with 6-digit brands, since
                    // the SQL then has either a literal list or an = test. Only the remaining case
                    // gets % for a prefix LIKE.
                    parList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (itemBrand6 == "1")
                {
                    parList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }

                else
                {
                    parList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(
                conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // branch_clsno is a prefix match against ISNULL(info.branch_clsno,'').
                parList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(
                conditions["item_no"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(
                conditions["item_subno"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(
                conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // A value that starts with '[' and contains ']' is cut to the text between the
                // first brackets and used without %. For example, "[A12]Name" gives IndexOf(']') =
                // 4 and Substring(1, 3) = "A12", which LIKE then matches in full. Any other value
                // becomes a prefix.
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                if ((supcust_no.IndexOf('[') == 0) &&
                    (supcust_no.Contains('[') && supcust_no.Contains(']')))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);

                    parList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parList.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(
                conditions["item_rem"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(
                conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(
                conditions["item_name"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            //执行其他条件
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(
                conditions["stock_less"].ToObject<string>()))
            {
                // The value is converted to a decimal once for the null test and again for the
                // parameter value.
                Decimal? itemQrt = conditions["stock_less"].ToObject<decimal?>();
                if (itemQrt != null)
                {
                    parList.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(
                conditions["stock_more"].ToObject<string>()))
            {
                decimal? itemQrt = conditions["stock_more"].ToObject<decimal?>();
                if (itemQrt != null)
                {
                    parList.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(
                conditions["rm_counter"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(
               conditions["year_no"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(
               conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id and online_year are passed unchanged, matching the = test and the
                // whole-date LIKE in GetSqlString.
                parList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(
               conditions["online_year"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("fabric_id") &&
                   !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The parameter names here follow the SQL fragments, not the condition keys:
                // fabric_id → @fabric_no, pricefea_id → @price_property.
                parList.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") &&
                  !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") &&
                !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                parList.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            //这里处理不等于查询条件(外键，包含在图片等字段)
            FilterExactQueryFields(conditions, parList);

            // The list also holds whatever FilterExactQueryFields added for the remaining
            // exact-match fields.
            return parList;
        }

        protected override string GetDefaultSort()
        {
            // supcust_no is the alias of i.main_supcust in the SELECT, so the default sort follows
            // the grouping key.
            return "supcust_no";
        }
    }
}
