/*
 * Builds the T-SQL text and the matching parameter list for a stock report that totals stock per
 * item brand. GetSqlString assembles a SELECT with quantity, cost, large-unit, jc, sale-price and
 * optional on-the-way columns, inlining the operator's stock rights as literals that decide which
 * rows count toward the quantity columns. It leaves a "{0}" placeholder before GROUP BY and fills
 * it at the end with a WHERE clause built from the condition dictionary, branch scoping and
 * data-grant rules. GetParams supplies SqlParameters for the @-named placeholders. Both methods
 * test the same condition keys and settings, so that the SQL references the same parameters that
 * the list provides.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryBrandAppService : BaseReportAppService<RptStockQueryBrandDTO>
    {

        /// <summary>
        /// Returns finished SQL, not a template: every branch below appends to sb2 or sqlWhere, and
        /// the last step formats the WHERE text into sb2's "{0}" slot. isAreaLogin picks the rights
        /// branch in the quantity CASEs. currentBranchNo is matched against the first four
        /// characters of each stock row's branch_no.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Holds the query with its "{0}" placeholder still unformatted until the final
            // string.Format.
            string sqlstr = "";
            //有无库存数查看权限
            string grant = "0";
            //有无库存成本查看权限
            string grant2 = "0";
            // "1" when logged in by area; inlined into the SQL CASE, where it chooses whether only
            // grant applies ("1") or grant and grant2 are split by branch ("0").
            string islower = "0";
            // Compared in SQL with left(s.branch_no,4), so stock rows whose branch code starts
            // with the login branch use grant, and all other rows use grant2.
            string branch_temp = currentBranchNo;
            string usr_no = currentOperId;

            if (isAreaLogin)
            {
                islower = "1";
            }

            OperGrantService os = new OperGrantService();
            // Both rights are read before the SQL is built because their results are inlined as
            // the literals '0'/'1' into the CASE expressions, not evaluated per row.
            bool hasStockRight = os.HasStockRight(usr_no);
            bool hasOtherStockRight = os.HasOtherStockRight(usr_no);

            if (hasStockRight)
            {
                grant = "1";
            }

            if (hasOtherStockRight)
            {
                grant2 = "1";
            }

            // Only the exact value "1" adds the on-the-way columns and the OTW join; any other
            // value yields constant zero columns.
            string add_on_the_wayStock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0"); //在途库存统计[1-统计0-不统计]

            int add_on_the_wayStockDay;
            // A positive setting becomes a negative DATEADD offset, e.g. "30" → -30. Non-numeric,
            // zero or negative settings fall back to -14, which limits on-the-way sheets to those
            // dated in the last 14 days.
            if (int.TryParse(SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out add_on_the_wayStockDay) && add_on_the_wayStockDay > 0) //调离有效天数
            {
                add_on_the_wayStockDay = -add_on_the_wayStockDay;
            }
            else
            {
                add_on_the_wayStockDay = -14;
            }

            // Spliced right after "ON info.branch_no=left(s.branch_no,4)", so any text here
            // extends that join's ON condition rather than the WHERE clause. The bare newline adds
            // nothing.
            string tmp_where = "\n";
            // Applies only when Look_Franchise_Stock is "0". Trade types "0" and "1" stay
            // unfiltered, "8" is limited to its own branch with trade_type '8', and every other
            // type excludes trade_type '8' branches.
            if (SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    tmp_where = "\n AND info.trade_type <> '8' \n";
                }

                if (currentBranchTradeType == "8")
                {
                    tmp_where = $"\n AND info.trade_type = '8' AND info.branch_no='{currentBranchNo}' \n";
                }
            }

            StringBuilder sb2 = new StringBuilder();
            // Quantity columns are gated only when the operator is not '1001'. In area mode, every
            // row counts only if grant is '1'. Otherwise rows of the login branch follow grant and
            // others follow grant2. Example: operator '2001', islower '0', grant '1', grant2 '0',
            // login '0002': a '000201' row adds its qty and a '000301' row adds 0. stock_amt and
            // nottax_amt are never gated. large_qty divides by purchase_spec (qty 30, spec 12 →
            // 2.5000; spec 1 or ≤0 keeps 30). nottax_amt with qty 10, cost 11.3, tax 0.13 gives
            // 113/1.13 = 100. The trailing comma needs one of the next appends.
            sb2.Append(@"                                        
                    SELECT
                    item_brand = i.item_brand,                         
                    item_brandname = b.item_brandname,   
                      
                    stock_qty = 
                    case when '" + usr_no + @"' <> '1001' then
                        case '" + islower + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + grant + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + branch_temp + @"'
                                then  case '" + grant + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else  case '" + grant2 + @"' when '1' then s.stock_qty 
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
                        case when '" + usr_no + @"' <> '1001' then
                        case '" + islower + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + grant + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + branch_temp + @"'
                                then  case '" + grant + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                else  case '" + grant2 + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum((CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END))
                    end,
                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),  
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),stpos_amt = SUM(s.stock_qty*p.sale_price),");
            // sum_stock_qty adds OTW's on-the-way quantity to stock. A missing right zeroes only
            // the stock part, so on-the-way quantity still shows. on_the_way_qty itself is not
            // gated by any right.
            if (add_on_the_wayStock == "1")
            {
                sb2.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + usr_no + @"' <> '1001' then
                        case '" + islower + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + grant + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + branch_temp + @"'
                                then  case '" + grant + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + grant2 + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end ");
            }
            else
            {
                // Zero-valued columns of the same NUMERIC(16,4) type keep the result's column set
                // the same whether or not on-the-way counting is on.
                sb2.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // jc totals limit_qty minus real_qty per branch and item from four sources: items with
            // no combsplit row; component items whose combined item has combine_sta '1';
            // quantities moved to the combined item for combine_sta '4', divided by item_qty (6
            // with item_qty 3 → 2; item_qty ≤0 treated as 1); and element rows multiplied by
            // item_qty, matched on the four-character branch. Totals of 0 are dropped by the join
            // condition. The inner joins drop stock rows lacking item, four-character branch or
            // branch price rows.
            sb2.Append(@" FROM t_im_branch_stock s  with(nolock)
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
                    INNER JOIN t_bd_item_info i ON i.item_no = s.item_no 
                    INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4)
                    " + tmp_where + @" 
                    INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no                    
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand ");

            // The counter is reached through the price row. Being a LEFT JOIN, it keeps rows
            // without a counter unless the rm_counter filter, which needs o.counter_id, is
            // applied.
            sb2.Append(@" left join t_rm_counter o on p.counter_id=o.counter_id ");

            if (add_on_the_wayStock == "1")
            {
                // Formatted in its own AppendFormat so that {0} here takes the day offset, while
                // the "{0}" appended next survives for the final string.Format. Sums outstanding
                // qty minus qty2 from approved 'DO' sheets by destination branch and 'MD' sheets
                // with db_no '-' by four-character branch, with status '0' or '3', inside the day
                // window. Joining only to the MIN branch_no stock row of each item and branch adds
                // each on-the-way amount once, not once per sub-branch row.
                sb2.AppendFormat(@" LEFT JOIN (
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
", add_on_the_wayStockDay);
            }

            // The WHERE clause is formatted into this slot, so filters act on stock rows before
            // they are grouped by brand.
            sb2.Append(@"{0}
GROUP BY i.item_brand,b.item_brandname ");

            sqlstr = sb2.ToString();
            // Each clause starts with " AND", to follow the "WHERE 1=1" prefix added at the end.
            StringBuilder sqlWhere = new StringBuilder();

            // Each optional filter needs its key present and a non-blank trimmed value. GetParams
            // applies the same test, so every @name used here gets a parameter.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND s.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND o.counter_id LIKE @rm_counter");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND  i.year_no like @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Equality instead of LIKE; GetParams passes season_id without a trailing "%".
                sqlWhere.Append(" AND  i.season_no = @season_id");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 renders the date as yyyy-mm-dd. GetParams adds no "%", so this matches
                // the whole date string unless the caller's value has its own wildcard.
                sqlWhere.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            // Read again in GetParams; the two must agree on whether class and brand values are
            // inlined or passed as parameters.
            string isMul_sel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (isMul_sel == "1")
                {
                    // Multi-select splits on ';' and ORs prefix matches with quotes doubled, e.g.
                    // "01;02" → ( i.item_clsno like '01%'  or i.item_clsno like '02%'). An empty
                    // segment such as in "01;" becomes like '%', which matches every class.
                    string item_clsnol = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] item_clsnola = item_clsnol.Split(';');
                    string str_clsno = "";
                    if (item_clsnola != null && item_clsnola.Length > 0)
                    {
                        for (int i = 0; i < item_clsnola.Length; i++)
                        {
                            if (i == 0)
                            {
                                str_clsno += " i.item_clsno like '" + item_clsnola[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                str_clsno += "  or i.item_clsno like '" + item_clsnola[i].Replace("'", "''") + "%'";
                            }

                        }

                    }

                    sqlWhere.Append(" AND ( " + str_clsno + ") ");
                }
                else
                {
                    sqlWhere.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Multi-select takes precedence. Without it, "1" makes the brand an exact match,
                // and otherwise a prefix match with "%" from GetParams.
                string brand_one_level = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (isMul_sel == "1")
                {

                    // Same splitting and prefix OR-ing as the class list, applied to i.item_brand.
                    string item_clsnol = conditions["item_brand"].ToObject<string>().Trim();
                    string[] item_clsnola = item_clsnol.Split(';');
                    string str_clsno = "";
                    if (item_clsnola != null && item_clsnola.Length > 0)
                    {
                        for (int i = 0; i < item_clsnola.Length; i++)
                        {
                            if (i == 0)
                            {
                                str_clsno += " i.item_brand like '" + item_clsnola[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                str_clsno += "  or i.item_brand like '" + item_clsnola[i].Replace("'", "''") + "%'";
                            }

                        }
                    }

                    sqlWhere.Append(" AND ( " + str_clsno + ") ");

                }
                else if (brand_one_level == "1")
                {
                    sqlWhere.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sqlWhere.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            // Compared per stock row, before grouping, so it selects rows whose own stock_qty is
            // below the value, not brands whose total is.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? minStock = conditions["stock_less"].ToObject<decimal?>();
                if (minStock != null)
                {
                    sqlWhere.Append(" AND s.stock_qty < @stock_less");
                }
            }
            // Like stock_less, a per-row bound applied before brand totals are summed.
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more != null)
                {
                    sqlWhere.Append(" AND s.stock_qty > @stock_more");
                }
            }
            // Only a true value adds the filter; an absent key leaves zero-stock rows in.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sqlWhere.Append(" AND s.stock_qty <> 0");
            }
            //过滤禁售、停产
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                // An absent key leaves sale_flag 2 rows in; only an explicit false removes them.
                sqlWhere.Append(" AND p.sale_flag <> 2");
            }

            // Branch scoping is skipped entirely for operator '1001' and for super-grant
            // operators, who see every branch the joins allow.
            bool superGrant = _grantSrv.SuperGrant_flag(currentOperId);
            bool look_other_stock = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            if (currentOperId != "1001" && !superGrant)//其他非超级管理员的查询权限
            {
                // The list is inlined into IN(...) and used only in area mode when
                // Look_Other_Stock is off.
                string branchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    if (!look_other_stock)
                    {
                        // With Look_Other_Stock off, area logins are limited to their granted
                        // branches. Both cases keep only branches whose header is '0000' and whose
                        // trade_type is not '1'.
                        sqlWhere.Append(" AND info.branch_no IN(" + branchs + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        sqlWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else
                {
                    // Login branch '0000' sees every branch under header '0000' except trade_type
                    // '1'.
                    if (currentBranchNo == "0000")
                    {
                        sqlWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    else if (IsBranchHeader(currentBranchNo))
                    {
                        // A header branch sees the branches it heads, plus itself when its own
                        // trade_type is '1'.
                        sqlWhere.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                    }
                    else
                    {
                        if (look_other_stock)
                        {
                            // If the login branch's header is '0000', this matches every branch
                            // except '0000' with trade_type not '1'. Otherwise it matches branches
                            // sharing the login branch's header, again excluding trade_type '1'.
                            sqlWhere.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                        }
                        else
                        {
                            // Without Look_Other_Stock, a plain branch sees only its own stock.
                            sqlWhere.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                        }
                    }
                }
            }

            DataRightType dataType = new DataRightType();
            string hasBranch = "";
            bool use_price_data_grant = UsePriceDataAuthorization();//是否启用了商品数据授权
            // Called whether or not data authorization is on. dataType chooses the column to
            // filter and hasBranch holds the list that is inlined into IN(...).
            bool check_data_grant_result = CheckDataGrant(currentOperId, out dataType, out hasBranch);

            //需要根据已数据授权里面的厂商或类别过滤
            if (use_price_data_grant)
            {
                if (check_data_grant_result)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        string brand_one_level = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level == "1")
                        {
                            // Exact brand codes when brand_one_level_6bit is "1". Otherwise a
                            // brand passes when its first one or two characters are in the list,
                            // e.g. granted '01' admits brand '0123'. b comes from a LEFT JOIN, so
                            // items without a brand row fail either test.
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", hasBranch);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", hasBranch);
                        }
                    }
                    else if (dataType == DataRightType.Type)
                    {
                        // The same one- or two-character prefix rule, applied to the class code
                        // from the LEFT-joined class table.
                        sqlWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", hasBranch);
                    }
                }
                else
                {
                    sqlWhere.Append(" AND 1=2"); //如果启用商品数据授权,又没有相应的权限，则无权限查看报表数据
                }
            }

            // Items whose item_stock is not '1' are always excluded, whatever the conditions say.
            string sql_filter = $" WHERE 1=1 AND i.item_stock = '1' {sqlWhere.ToString()}";

            // Only the single "{0}" left in sqlstr is replaced, since the on-the-way block's
            // placeholder was consumed earlier.
            string sql = string.Format(sqlstr, sql_filter);
            return sql;
        }

        /// <summary>
        /// Mirrors the conditions tested by GetSqlString. Prefix-matched values get "%" appended,
        /// and exact-matched ones are passed as trimmed.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> tmpParameters = new List<SqlParameter>();

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix match: "A12" becomes "A12%", so any item number starting with A12
                // matches.
                tmpParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            // Always adds @supcust_no, even when GetSqlString left its clause out. A leading
            // bracket form such as "[S001]xyz" yields "S001" with no "%", an exact LIKE; other
            // text, including "", gets "%" appended.
            string supcust_no = conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>().Trim() : "";
            if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
            {
                supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                tmpParameters.Add(new SqlParameter("@supcust_no", supcust_no.ToString()));
            }
            else
            {
                tmpParameters.Add(new SqlParameter("@supcust_no", supcust_no.ToString() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No "%", matching the equality test in the SQL.
                tmpParameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Passed without "%", as the SQL's date LIKE expects.
                tmpParameters.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                tmpParameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            string isMul_sel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (isMul_sel == "1")
                {

                    // In multi-select mode the SQL inlines the class values, so this parameter is
                    // passed without being referenced there.
                    tmpParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    tmpParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Same three-way choice as GetSqlString: multi-select and one-level both pass the
                // raw value, and otherwise "%" is appended for a prefix match.
                string brand_one_level = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (isMul_sel == "1")
                {
                    tmpParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));

                }
                else if (brand_one_level == "1")
                {
                    tmpParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    tmpParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less != null)
                {
                    // The value is read a second time; it is non-null here because of the check
                    // above.
                    tmpParameters.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more != null)
                {
                    tmpParameters.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            //精确查找
            FilterExactQueryFields(conditions, tmpParameters);

            return tmpParameters;
        }

    }

}
