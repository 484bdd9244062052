/*
 * Builds the SQL text and the parameter list for a stock report that sums stock per branch.
 * GetSqlString writes a SELECT over t_im_branch_stock with a trailing {0} slot. The SELECT masks
 * quantities by the operator's stock rights, prices stock against branch sale prices, adds a
 * limit_qty minus real_qty total from t_rm_tend_luggage_info, and can add on-the-way transfer
 * quantities. The method then fills the slot with a WHERE clause built from the request
 * conditions, the operator's branch scope and the brand or class data grants. GetParams reads the
 * same condition keys and the same system settings to create the SqlParameter values for the @
 * names that clause uses. The two methods must therefore change together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryBranchAppService : BaseReportAppService<RptStockQueryBranchDTO>
    {
        /// <summary>
        /// Setting service owned by this instance. It serves the stock_quey_many_sel and
        /// brand_one_level_6bit lookups; the other settings in this file are read through
        /// SysSettingSrv.
        /// </summary>
        private ISysSettingService _sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();

        /// <summary>
        /// Returns the finished SQL. The SELECT/FROM/GROUP BY template is built first with a {0}
        /// slot before GROUP BY, then the WHERE text is collected, and one string.Format at the end
        /// joins them.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            // These flags are "0"/"1" strings rather than bools because they are pasted into the
            // SQL as quoted literals and tested there by CASE '...' WHEN '1'.
            string isAdminLogin = "0";
            string isOtherBranchLogin = "0";
            string isAreaLogin_int = "0";
            string currentBranchNo_grantLike = currentBranchNo;
            string currentOperId_grantLike = currentOperId;
            isAreaLogin_int = isAreaLogin ? "1" : "0";
            OperGrantService grantSrv = new OperGrantService();
            // HasStockRight decides whether quantities of the operator's own branch are shown;
            // HasOtherStockRight does the same for other branches (see the CASE in the SELECT).
            bool hasStockRight = grantSrv.HasStockRight(currentOperId_grantLike);
            bool hasOtherStockRight = grantSrv.HasOtherStockRight(currentOperId_grantLike);
            if (hasStockRight)
            {
                isAdminLogin = "1";
            }
            if (hasOtherStockRight)
            {
                isOtherBranchLogin = "1";
            }
            //是否添加在途库存
            string isAddOnTheWayStock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");
            
            //在途库存计算配送日期前后多少天内库存
            int dbOffsetDay;
            // Turns the day count into a negative offset for DATEADD. A setting of "7" gives -7,
            // so on-the-way sheets with a work_date in the last 7 days count; "0", a negative
            // number or non-numeric text all fall back to -14.
            if (int.TryParse(SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out dbOffsetDay) && dbOffsetDay > 0)
            {
                dbOffsetDay = -dbOffsetDay;
            }
            else
            {
                dbOffsetDay = -14;
            }

             // Text spliced directly after the t_bd_branch_info join's ON condition, so any AND
             // here narrows that inner join; the bare newline adds nothing.
             string isFranchiseMark = "\n";
            string isFranchiseLook = SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0");
            if (isFranchiseLook == "0")
            {
                // Applies only when Look_Franchise_Stock is "0". An operator whose branch trade
                // type is not "8", "0" or "1" loses rows of trade_type '8' branches, while types
                // "0" and "1" get no extra condition.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    isFranchiseMark = "\n AND info.trade_type <> '8' \n";
                }

                if (currentBranchTradeType == "8")
                {
                    // An operator at a trade type "8" branch sees only its own branch, and only if
                    // that branch itself has trade_type '8'.
                    isFranchiseMark = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }

                
            }

            // Everything below up to the WHERE slot is one aggregate query grouped by s.branch_no,
            // so each CASE on left(s.branch_no,4) is constant within a group.
            StringBuilder myStringBuilder = new StringBuilder();
            // Quantity columns are masked and amount columns are not. Operator "1001" always gets
            // the raw sum. For others on an area login, the sum shows only when isAdminLogin is
            // '1', else 0. Otherwise a branch whose first four characters equal the login branch
            // follows isAdminLogin, and any other branch follows isOtherBranchLogin. cj_price_rate
            // is (sale value − cost) / sale value, with p.sale_price falling back to i.sale_price:
            // sale 200 and cost 150 give 0.25, and zero sale value gives 0. large_qty divides by
            // purchase_spec unless it is 1 or ≤0, so 24 units at spec 6 give 4. stpos_amt uses
            // p.sale_price with no fallback.
            myStringBuilder.Append(@"  
                    SELECT
                    branch_no = s.branch_no, 
                           
                    branch_name = dbo.fn_get_branch_name(s.branch_no),  
                    stock_qty = 
                    case when '" + currentOperId + @"' <> '1001' then
                        case '" + isAreaLogin_int + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + isAdminLogin + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentBranchNo_grantLike + @"'
                                then  sum(case '" + isAdminLogin + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                                else   sum(case '" + isOtherBranchLogin + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end )
                                end
                        
                        end
                    else sum(s.stock_qty)
                    end,
                       
                    stock_amt = SUM(s.stock_qty*s.avg_cost),     
case SUM(ISNULL(p.sale_price, i.sale_price)*s.stock_qty) when 0 then 0 else (SUM(ISNULL(p.sale_price, i.sale_price)*s.stock_qty) - SUM(s.stock_qty*s.avg_cost))/SUM(ISNULL(p.sale_price, i.sale_price)*s.stock_qty) end  as cj_price_rate,
(SUM(ISNULL(p.sale_price, i.sale_price)*s.stock_qty)  - SUM(s.stock_qty*s.avg_cost)) as cj_amt,
                    nottax_amt = SUM((s.stock_qty*s.avg_cost)/(1+isnull(i.purchase_tax,0))),
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                    case when '" + currentOperId + @"' <> '1001' then
                        case '" + isAreaLogin_int + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + isAdminLogin + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentBranchNo_grantLike + @"'
                                then  sum(case '" + isAdminLogin + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end )
                                else   sum(case '" + isOtherBranchLogin + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                                end
                        
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,


                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),stpos_amt = SUM(s.stock_qty*p.sale_price),");
            // Setting add_onthewaystock "1" adds real on-the-way columns, read from the OTW join
            // appended further down. Both pieces are guarded by the same test and must stay that
            // way.
            if (isAddOnTheWayStock == "1")
            {
                // The masking here differs from stock_qty: when the right is missing,
                // sum_stock_qty still shows the on-the-way part alone instead of 0.
                myStringBuilder.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + currentOperId + @"' <> '1001' then
                        case '" + isAreaLogin_int + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + isAdminLogin + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + currentBranchNo_grantLike + @"'
                                then  case '" + isAdminLogin + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                                else   case '" + isOtherBranchLogin + @"' when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                                end
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end  ");
            }
            else
            {
                // Emits zero-valued columns under the same names, so the result keeps the same
                // shape whether or not on-the-way stock is enabled.
                myStringBuilder.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }
            // The jc subquery totals limit_qty − real_qty per branch and item from four UNION ALL
            // sources. Plain items not in t_bd_item_combsplit pass as they are. Components of
            // combine_sta '1' items keep their own item_no. For combine_sta '4' items the
            // difference is moved to the combined item and divided by item_qty. Rows in
            // t_bd_item_element are spread to their element items and multiplied by item_qty. A
            // difference of 10 with item_qty 5 gives 2 in the third branch and 50 in the fourth,
            // and item_qty ≤ 0 is treated as 1. Groups totalling 0 are dropped by the join
            // condition. The inner join to t_pc_branch_price removes stock rows that have no price
            // row for the branch's first four characters, and the c and b joins exist for the
            // data-grant filters.
            myStringBuilder.Append(@"   FROM t_im_branch_stock s with(nolock)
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
					   INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4)
                        " + isFranchiseMark + @" 
                    INNER JOIN t_pc_branch_price p  with(nolock)  ON p.branch_no = info.branch_no AND p.item_no = s.item_no                   
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand  ");

            //左联连柜组
            myStringBuilder.Append(" left join t_rm_counter o on p.counter_id=o.counter_id ");
            if (isAddOnTheWayStock == "1")
            {
                // Sums qty − qty2 of approved DO sheets per receiving branch and of approved MD
                // sheets with db_no '-' per first four characters of the receiving branch, limited
                // to order_status '0' or '3' and the offset window. The AppendFormat uses up its
                // own {0} with dbOffsetDay, so only the later {0} is left for the WHERE clause.
                // The MIN(branch_no) test attaches the total to just one stock row per item within
                // a four-character branch. With rows 000101 and 000102 for the same item, only
                // 000101 receives it, so the quantity is not counted once per sub-branch.
                myStringBuilder.AppendFormat(@" LEFT JOIN (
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
", dbOffsetDay);
            }
            // This {0} is the slot the WHERE clause fills. It sits before GROUP BY, so every
            // filter below acts on stock rows before they are summed.
            myStringBuilder.Append(@"{0}
GROUP BY s.branch_no");

            sql = myStringBuilder.ToString();
            // Each filter below is appended only when its key exists and the trimmed value is not
            // empty. GetParams uses the same test to add the matching @ parameter, so a change to
            // one test must be made in both methods.
            StringBuilder whereStringBuilder = new StringBuilder();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND s.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND i.item_subno LIKE @item_subno");
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            //柜组
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND o.counter_id LIKE @rm_counter");
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND i.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND i.item_supcust LIKE @item_supcust");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND  i.year_no like @year_no");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Exact match. GetParams passes season_id without an appended '%'.
                whereStringBuilder.Append(" AND  i.season_no = @season_id");
            }

            //上架年份
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // The item's newprod_tiem is formatted with style 23 (yyyy-mm-dd). GetParams adds
                // no '%', so the LIKE pattern is exactly the text the caller sent.
                whereStringBuilder.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }

            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereStringBuilder.Append(" AND s.branch_no LIKE @branch_no");
            }

            //门店分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL lets branches with no class still match a pattern such as '%'.
                whereStringBuilder.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
           }

           // When this setting is "1", item_clsno and item_brand may hold several values separated
           // by ';', each matched as a prefix.
           string quyMoreSelcet = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (quyMoreSelcet == "1")
                {
                    string item_clsno = conditions["item_clsno"].ToObject<string>().Trim();
                    // For "01;02" this yields " i.item_clsno like @item_clsno_0  or i.item_clsno
                    // like @item_clsno_1". The parentheses keep the OR inside one AND term.
                    // GetParams splits the same trimmed text the same way, so the indexes line up.
                    string[] arry = item_clsno.Split(';');
                    string whereStr = "";
                    if (arry != null && arry.Length > 0)
                    {
                        for (int i = 0; i < arry.Length; i++)
                        {
                            if (i == 0)
                            {
                                whereStr += " i.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                whereStr += "  or i.item_clsno like @item_clsno_" + i;
                            }
                        }
                    }
                    whereStringBuilder.Append(" AND ( " + whereStr + ") ");
                }
                else
                {
                    whereStringBuilder.Append(" AND i.item_clsno LIKE @item_clsno");
                }
 
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                
                 // Multi-select wins over this setting. Without multi-select, brand_one_level_6bit
                 // "1" switches from a prefix LIKE to exact equality, and GetParams then omits the
                 // '%'.
                 string brand_one6_bitCfg = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                 if (quyMoreSelcet == "1")
                 {
                     
                     string item_brand = conditions["item_brand"].ToObject<string>().Trim();
                     string[] arry = item_brand.Split(';');
                     string whereStr = "";
                     if (arry != null && arry.Length > 0)
                     {
                         for (int i = 0; i < arry.Length; i++)
                         {
                             if (i == 0)
                             {
                                 whereStr += " i.item_brand like @item_brand_" + i;
                             }
                             else
                             {
                                 whereStr += "  or i.item_brand like @item_brand_" + i;
                             }
                         }
                     }
                     whereStringBuilder.Append(" AND ( " + whereStr + ") ");
                 }
                 else if (brand_one6_bitCfg == "1")
                {
                    whereStringBuilder.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    whereStringBuilder.Append(" AND i.item_brand LIKE @item_brand");
                }
                
            }
            
            // The filter is added only when the value converts to a decimal. This test does not
            // trim, unlike the text filters, and it must match the test in GetParams.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? tmp = conditions["stock_less"].ToObject<decimal?>();
                if (tmp.HasValue)
                {
                    whereStringBuilder.Append(" AND s.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? tmp = conditions["stock_more"].ToObject<decimal?>();
                if (tmp.HasValue)
                {
                    whereStringBuilder.Append(" AND s.stock_qty > @stock_more");
                }
            }
           
            // Removes zero-quantity stock rows before aggregation, so they add nothing to any
            // total.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                whereStringBuilder.Append(" AND s.stock_qty <> 0");
            }
            // A filter is applied only when the key is present and false. If obsolete_item is
            // missing, sale_flag 2 rows stay in.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                whereStringBuilder.Append(" AND p.sale_flag <> 2");
            }

            // The super-grant flag and operator "1001" both skip all branch scoping below.
            bool super_grant_flag = _grantSrv.SuperGrant_flag(currentOperId);//可以看其它库存的权限             
            // Look_Other_Stock "1" widens both area logins and ordinary branch logins beyond their
            // own granted branches.
            bool isAreaLookOtherBranchStockAfterAreaGrant = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            if (currentOperId != "1001" && !super_grant_flag)
            {
                // Returns text that is placed inside IN(...). It is computed here even when the
                // chosen branch does not use it.
                string ownBranchForArea_InSqlString = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    if (!isAreaLookOtherBranchStockAfterAreaGrant)
                    {
                        // Area login without the wider setting: only granted branches whose header
                        // is '0000' and whose trade_type is not '1'.
                        whereStringBuilder.Append(" AND info.branch_no IN(" + ownBranchForArea_InSqlString + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        whereStringBuilder.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else
                {
                    // For a non-area login, "0000" sees every branch under header '0000' except
                    // trade_type '1'. A header branch sees the branches it heads plus itself when
                    // its own trade_type is '1'.
                    if (currentBranchNo == "0000")
                    {
                        whereStringBuilder.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    else if (IsBranchHeader(currentBranchNo))
                    {
                        whereStringBuilder.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                    }
                    else
                    {
                        if (isAreaLookOtherBranchStockAfterAreaGrant)
                        {
                            // If the login branch's own header is '0000', this shows every branch
                            // except '0000' that does not have trade_type '1'. Otherwise it shows
                            // the non-'1' branches that share the login branch's header.
                            whereStringBuilder.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                        }
                        else
                        {
                            // Default for a plain branch login: only its own branch.
                            whereStringBuilder.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                        }
                    }
                }
            }

            //商品品牌 商品类别 价格数据权限 
            bool useDataGrant = UsePriceDataAuthorization();
            DataRightType dataGrantType = DataRightType.ByClass;
            string dataGrantStr = "";
            // The out values replace the ByClass default. dataGrantStr is pasted verbatim inside
            // IN(...), so it has to be SQL list text.
            var dataGrantFlag = CheckDataGrant(currentOperId, out dataGrantType, out dataGrantStr);
            if (useDataGrant)
            {
                if (dataGrantFlag)
                {
                    // Brand grants match the full brand code when brand_one_level_6bit is "1";
                    // otherwise they match its first one or two characters, as class grants always
                    // do.
                    if (dataGrantType == DataRightType.ByBrand)
                    {
                        string brand_one6_bitCfg = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one6_bitCfg == "1")
                        {
                            whereStringBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", dataGrantStr);
                        }
                        else
                        {
                            whereStringBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataGrantStr);
                        }
                    }
                    else if (dataGrantType == DataRightType.ByClass)
                    {
                        whereStringBuilder.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataGrantStr);
                    }
                }
                else
                {
                    // When price data authorization is on and the operator has no grant, 1=2 makes
                    // the report return no rows at all.
                    whereStringBuilder.Append(" AND 1=2");
                }
            }

            // 1=1 lets every collected condition start with AND. The item_stock = '1' filter
            // applies to every query.
            string whereString = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", whereStringBuilder.ToString());
            // Fills the single remaining {0}; a literal brace anywhere else in the template would
            // make this Format throw.
            string finalStr = string.Format(sql, whereString);
           

            return finalStr;
        }


        /// <summary>
        /// Builds the parameters for the @ names the WHERE clause can reference. Most text values
        /// get a trailing '%' for prefix matching, so "A01" becomes "A01%". The time argument is
        /// not read.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> colParams = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns branch_no into a prefix match, so "0001" also matches
                // sub-branches such as "000101".
                colParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + '%'));
           }

            #region 商品类别 商品品牌
            string quyMoreSelcet = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (quyMoreSelcet == "1")
                {
                    // @item_clsno is added alongside the indexed @item_clsno_0..n values that the
                    // multi-select clause uses.
                    colParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] clsArry = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < clsArry.Length; i++)
                    {
                        colParams.Add(new SqlParameter("@item_clsno_" + i, clsArry[i] + '%'));
                    }
                }
                else
                {
                    colParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
                }

                
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                
                string brand_one6_bitCfg = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (quyMoreSelcet == "1")
                {
                    colParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] brandArry = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < brandArry.Length; i++)
                    {
                        // Each brand piece becomes a prefix pattern, so "A;B" yields @item_brand_0
                        // = "A%" and @item_brand_1 = "B%".
                        colParams.Add(new SqlParameter("@item_brand_" + i, brandArry[i] + '%'));
                    }
                }
                else if (brand_one6_bitCfg == "1")
                {
                    // No '%' here because the 6-bit setting makes GetSqlString compare with =
                    // rather than LIKE.
                    colParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    colParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
                }
                
            }


            #endregion

            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? tmp = conditions["stock_less"].ToObject<decimal?>();
                if (tmp.HasValue)
                {
                    // The decimal is read a second time for the value; the first read only checked
                    // that it converts.
                    colParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? tmp = conditions["stock_more"].ToObject<decimal?>();
                if (tmp.HasValue)
                {
                    colParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }

            //供应商
            string supCustNo = conditions.ContainsKey("supcust_no") ? (conditions["supcust_no"].ToObject<string>() ?? "").Trim() : "";
            // Text starting with a bracket is matched exactly on the code inside the brackets.
            // "[S001]Acme" gives IndexOf(']') = 5 and Substring(1, 4) = "S001". Any other text
            // becomes a prefix, and a missing or empty value becomes "%". The parameter is added
            // in every case.
            if (supCustNo.IndexOf('[') == 0 && supCustNo.Contains('[') && supCustNo.Contains(']'))
            {
                supCustNo = supCustNo.Substring(1, supCustNo.IndexOf(']') - 1);
                colParams.Add(new SqlParameter("@supcust_no", supCustNo));
            }
            else
            {
                colParams.Add(new SqlParameter("@supcust_no", supCustNo + '%'));
            }

            //柜组
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + '%'));
            }

            //货号
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + '%'));
            }

            //商品名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + '%'));
            }

            //订货供应商
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + '%'));
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Added without '%' to match the exact season_no comparison in the WHERE clause.
                colParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            //上架年份
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                colParams.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            // Called last, after every other parameter is already in the list.
            FilterExactQueryFields(conditions, colParams);

            return colParams;
        }

    }
}
