/*
 * Builds the SQL text and parameters for a stock report summed per two-character item class.
 * GetSqlString first reads operator rights and system settings. It then runs a totals query over
 * branch stock to get overall cost and sale value, and uses those totals as fixed denominators in
 * a grouped SELECT. That SELECT adds permission-masked quantities, outstanding quantities from
 * t_rm_tend_luggage_info and, when enabled, in-transit quantities. Filters are gathered separately
 * and substituted into a {0} placeholder at the end. GetParams reads the same condition keys and
 * settings, so each @name the SQL emits gets a matching SqlParameter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryBigClassAppService : BaseReportAppService<RptStockQueryBigClassDTO>
    {
        /// <summary>
        /// sql拼装
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                                                string currentOperId, string currentBranchNo, string currentBranchTradeType,
                                                bool isAreaLogin, string currentAreaNo)
        {
            // v_check01 and v_check02 are spliced into the SQL as the literals '0' or '1' inside
            // CASE expressions, so they must hold exactly one of those two strings.
            string v_sql = "";
            string v_check01 = "0";
            string v_check02 = "0";
            string v_br_or_area = "0";
            string c_branch = currentBranchNo;
            string c_oper = currentOperId;
            // With "1" (area login) every stock row is masked by v_check01 alone. With "0" the SQL
            // compares the first four characters of s.branch_no with the current branch:
            // own-branch rows follow v_check01 and rows of other branches follow v_check02.
            v_br_or_area = isAreaLogin ? "1" : "0"; //区域还是自营店
            //检查操作员权限
            OperGrantService grantSrv = new OperGrantService();
            // Each right only turns its flag from "0" to "1". Without a right, the matching rows
            // add 0 to the quantity columns, while the amount columns stay unmasked.
            bool oper_boss = grantSrv.HasStockRight(c_oper); //操作员有权限,check01 ='1'
            bool other_stock = grantSrv.HasOtherStockRight(c_oper);//操作员有查看本店和其它库存的权限
            if (oper_boss)
            {
                v_check01 = "1";
            }
            if (other_stock)
            {
                v_check02 = "1";
            }
            #region 在途库存
            //是否启用在途 1表示是，0表示否
            string hasOnWayStock = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");//默认0
            //在途天数判断，默认14天  负数
            int day = 0;
            // The setting is turned into a negative day offset for DATEADD. "30" becomes -30, a
            // window of the last 30 days. "0", a negative value or text that does not parse all
            // give -14.
            if (int.TryParse(base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out day))
            {
                if (day > 0) { day = -1 * day; } else { day = -14; }
            }
            else { day = -14; }//默认14天
            #endregion
            //是否显示库存POS金额 1显示
            string stpos_flag = "1";
            // p_sqldiy is appended directly after the ON clause of the inner join to
            // t_bd_branch_info, so it acts as an extra row filter. It applies only when
            // Look_Franchise_Stock is "0". Trade type 8 sees only its own branch. Types other than
            // 8, 0 and 1 lose rows of type-8 branches. Types 0 and 1 get the bare newline, which
            // adds nothing.
            string p_sqldiy = "\n";
            if (base.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                    p_sqldiy = "\n AND info.trade_type <> '8' \n";
                if (currentBranchTradeType == "8")
                    p_sqldiy = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
            }

            //先计算出库存成本和售价总额，用于计算占比
            decimal cost_amt = new decimal(0);
            decimal sale_amt = new decimal(0);
            // isCascede is passed by ref. If GetSqlCondtions sets it to false, the totals query is
            // skipped, both totals stay 0, and both share columns become the constant 0.00.
            bool isCascede = true;
            List<string> SqlCondtions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref isCascede);


            // The totals query values all matching stock twice: at average cost and at branch sale
            // price. Prices are matched on the first four characters of the stock branch number,
            // so rows of sub-locations are priced at their parent branch. It uses the
            // GetSqlCondtions list, not the filter fragments built later for the main query.
            StringBuilder sb_cost = new StringBuilder();
            if (isCascede)
            {
                sb_cost.Append(@"SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt, SUM(a.stock_qty * c.sale_price) AS sale_amt
FROM t_im_branch_stock a WITH(NOLOCK)
INNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no
LEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no
");

                #region 绑定查询条件
                // The first condition is prefixed with WHERE and every later one with AND. If the
                // list is empty, there is no WHERE and the totals cover all stock rows.
                string Sql_con = "WHERE";
                for (int i = 0; i < SqlCondtions.Count; i++)
                {
                    sb_cost.AppendFormat("{0} {1}{2}", Sql_con, SqlCondtions[i], Environment.NewLine);
                    Sql_con = "AND";
                }
                #endregion

                // The parameters come from GetParams(conditions), so any @name placeholder inside
                // the SqlCondtions entries is resolved from that list.
                using (DataTable v_dt_cost = Repository.Database.SqlQueryForDatatable(sb_cost.ToString(), CommandType.Text, GetParams(conditions).ToArray()))
                {
                    // An aggregate without GROUP BY returns one row even when nothing matches,
                    // with NULL sums. Converter.Get is called with 0 as its second argument for
                    // those values.
                    if (v_dt_cost != null && v_dt_cost.Rows.Count > 0)
                    {
                        cost_amt = Converter.Get<decimal>(v_dt_cost.Rows[0]["cost_amt"], 0);
                        sale_amt = Converter.Get<decimal>(v_dt_cost.Rows[0]["sale_amt"], 0);
                    }
                }
            }
            StringBuilder strb = new StringBuilder();
            strb.Append("SELECT ");
            // The totals are written into the SQL as literal numbers with two decimals. A total
            // that rounds to 0.00 therefore gets a constant column instead of a division. The
            // share is a fraction, not a percentage: a class costing 2500 against a total of
            // 10000.00 gives 0.25.
            if (Math.Round(cost_amt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                strb.AppendFormat("SUM(s.stock_qty * s.avg_cost) / {0:F2} AS stock_cost_per", cost_amt);
            }
            else
            {
                strb.Append("0.00 AS stock_cost_per");
            }

            if (Math.Round(sale_amt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                strb.AppendFormat(", SUM(s.stock_qty * p.sale_price) / {0:F2} AS stock_sale_per", sale_amt);
            }
            else
            {
                strb.Append(", 0.00 AS stock_sale_per");
            }
            // Operator '1001' gets plain sums for both quantity columns. Any other operator gets
            // each row zeroed by the flags. Example with a non-area login at branch '0101',
            // v_check01 '1' and v_check02 '0': rows of 0101 count and rows of 0202 add 0.
            // large_qty divides by purchase_spec unless it is 1 or not positive, so 24 pieces at
            // spec 12 give 2.0000. nottax_amt divides cost by 1 plus the purchase tax, so 113 at a
            // tax of 0.13 gives 100.
            strb.Append(@",item_clsno = c.item_clsno,                         
                        item_clsname = c.item_clsname,                         

                        stock_qty = 
                        case when '" + c_oper + @"' <> '1001' then
                            case '" + v_br_or_area + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            sum(case '" + v_check01 + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end )
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 sum(
                                 case when left(s.branch_no,4) = '" + c_branch + @"'
                                 then  case '" + v_check01 + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 else   case '" + v_check02 + @"' when '1' then s.stock_qty 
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
                        case when '" + c_oper + @"' <> '1001' then
                            case '" + v_br_or_area + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            sum(case '" + v_check01 + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                    when '0' then 0 end )
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 sum(
                                 case when left(s.branch_no,4) = '" + c_branch + @"'
                                 then  case '" + v_check01 + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                    when '0' then 0 end 
                                 else   case '" + v_check02 + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                    when '0' then 0 end 
                                 end
                                 )
                            end
                       else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                       end,
                        jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),
                        jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");
            // stpos_flag is set to "1" above and never changed, so this step always emits
            // stpos_amt at branch sale price. The join to t_pc_branch_price further down is
            // likewise always added.
            if (stpos_flag == "1") { strb.Append("stpos_amt = SUM(s.stock_qty*p.sale_price),"); } else { strb.Append("stpos_amt = 0.0000,"); }
            // The unqualified on_the_way_qty refers to the OTW derived table that is joined
            // further down only when this setting is "1". In sum_stock_qty the permission flags
            // mask only the stock part, so in-transit quantity is still added when a flag is 0.
            // This fragment ends without a comma because FROM follows.
            if (hasOnWayStock == "1")//如果启用在途库存
            {
                strb.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                        --合计库存
                        sum_stock_qty = 
                        case when '" + c_oper + @"' <> '1001' then
                            case '" + v_br_or_area + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            case '" + v_check01 + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                    when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 sum(
                                 case when left(s.branch_no,4) = '" + c_branch + @"'
                                 then  case '" + v_check01 + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                    when '0' then isnull(on_the_way_qty,0) end 
                                 else   case '" + v_check02 + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                    when '0' then isnull(on_the_way_qty,0) end 
                                 end
                                 )
                            end
                        else sum(s.stock_qty + isnull(on_the_way_qty,0))
                        end ");
            }
            else
            {
                // With in-transit disabled, both columns are constant NUMERIC(16,4) zeros, so the
                // result has the same columns either way.
                strb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // jc sums limit_qty minus real_qty per branch and item from t_rm_tend_luggage_info in
            // four ways. Items absent from t_bd_item_combsplit are taken as they are. Components
            // of a combine_sta '1' item keep their own number. Components of a combine_sta '4'
            // item are converted to the combined item by dividing by c.item_qty, treated as 1 when
            // it is not positive. Mixed items in t_bd_item_element are expanded to components by
            // multiplying. For example, 10 outstanding units of a component with item_qty 5 under
            // status '4' become 2 of the combined item. Pairs that total zero are not joined, and
            // ISNULL above turns them into 0.
            strb.Append(@"  FROM t_im_branch_stock s with(nolock) 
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
					   INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4) " + p_sqldiy);

            // This is an inner join on the four-character branch, so stock rows of items that have
            // no price record at that branch drop out of every column.
            if (stpos_flag == "1") { strb.Append(" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no "); }
            // Classes are matched on the first two characters of the item class, which is what
            // makes each group a top-level class. Because the join is LEFT, items whose prefix has
            // no class row still appear, grouped under NULL. The brand join supplies b.item_brand
            // for the brand data-right filter.
            strb.Append(@"                 
                        LEFT JOIN t_bd_item_cls c ON  c.item_clsno = left(i.item_clsno,2) 
                        LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand ");
            // This join refers to alias p, so it must come after the price join. It supplies
            // o.counter_id for the rm_counter filter.
            strb.Append(" left join t_rm_counter o on p.counter_id=o.counter_id ");
            if (hasOnWayStock == "1")
            {
                // OTW sums qty minus qty2 per destination branch and item, from approved sheets
                // with order_status '0' or '3' dated within the day offset. Both {0} are filled
                // with that negative offset. 'DO' sheets are keyed by d_branch_no as stored, and
                // 'MD' sheets with db_no '-' by its first four characters. The join is limited to
                // the stock row with the smallest branch_no for that item under the branch, so
                // in-transit is counted once even with several sub-location rows: of '0101' and
                // '010101', only '0101' gets it. This text goes through AppendFormat, so any
                // literal brace added here must be doubled.
                strb.AppendFormat(@" LEFT JOIN (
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
", day);
            }
            // The {0} placeholder receives the WHERE clause at the end, after all joins and before
            // GROUP BY. The whole template later passes through string.Format, so no other
            // unescaped brace may appear in the text appended to strb.
            strb.Append(@"{0}
GROUP BY c.item_clsno,c.item_clsname ");




            v_sql = strb.ToString();

            // Each fragment below is added only when its key exists and the trimmed value is
            // non-empty, the same test GetParams uses, so a placeholder appears exactly when its
            // parameter is supplied. Most LIKE filters become prefix matches through the % that
            // GetParams appends. season_id, fabric_id, pricefea_id and age_id use equality.
            // online_year compares the yyyy-mm-dd text of newprod_tiem without an added %, so any
            // wildcard must come with the value.
            StringBuilder where = new StringBuilder();
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                where.Append(" AND o.counter_id LIKE @rm_counter");
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND  i.year_no like @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND  i.season_no = @season_id");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                where.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.branch_no LIKE @branch_no");
            }
            //是否可以多选
            string v_string_more_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (v_string_more_sel == "1")
                {
                    string v_str_itemclsno = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] v_counter_arr = v_str_itemclsno.Split(';');
                    string v_str_sql = "";
                    if (v_counter_arr != null && v_counter_arr.Length > 0)
                    {
                        for (int i = 0; i < v_counter_arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                v_str_sql = v_str_sql + " i.item_clsno like '" + v_counter_arr[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                v_str_sql = v_str_sql + "  or i.item_clsno like '" + v_counter_arr[i].Replace("'", "''") + "%'";
                            }
                        }
                    }

                    where.Append(" AND ( " + v_str_sql + ") ");
                }
                else
                {
                    where.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // brand_one_level_6bit matters here only when multi-select is off. "1" compares
                // the whole brand code for equality as a literal; otherwise the parameter is
                // matched as a prefix.
                string v_sql_brand_flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                if (v_string_more_sel == "1")
                {
                    string v_str_itembrand = conditions["item_brand"].ToObject<string>().Trim();
                    string[] v_counter_arr = v_str_itembrand.Split(';');
                    string v_str_sql = "";
                    if (v_counter_arr != null && v_counter_arr.Length > 0)
                    {
                        for (int i = 0; i < v_counter_arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                v_str_sql = v_str_sql + " i.item_brand like '" + v_counter_arr[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                v_str_sql = v_str_sql + "  or i.item_brand like '" + v_counter_arr[i].Replace("'", "''") + "%'";
                            }
                        }
                    }

                    where.Append(" AND ( " + v_str_sql + ") ");
                }
                else if (v_sql_brand_flag == "1")
                {
                    where.Append(" AND i.item_brand = '" + conditions["item_brand"].ToObject<string>().Trim().Replace("'", "''") + "'");
                }
                else
                {
                    where.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            // The bounds are strict and compare each stock row's quantity before grouping, not the
            // class totals. An empty string is skipped before the decimal conversion is tried.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stcokLess = conditions["stock_less"].ToObject<decimal?>();
                if (stcokLess != null)
                {
                    where.Append(" AND s.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stockMore = conditions["stock_more"].ToObject<decimal?>();
                if (stockMore != null)
                {
                    where.Append(" AND s.stock_qty > @stock_more");
                }
            }
            // only_validStock true removes zero-quantity rows. obsolete_item present and false
            // removes price records with sale_flag 2. If either key is absent, nothing is added.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                where.Append(" AND s.stock_qty <> 0");
            }
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                where.Append(" AND p.sale_flag <> 2");
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.fabric_no = @fabric_no ");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.price_property = @price_property ");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.age_id = @age_id ");
            }


            // Operator '1001' and operators with the super grant skip the branch scope below.
            // Look_Other_Stock "1" widens what area logins and ordinary stores may see.
            bool superGrant = _grantSrv.SuperGrant_flag(currentOperId);
            bool stockGrant = base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";
            #region 库存把总部的各个折扣门店库存都授权给总部以下门店
            //权限（有观察查看其它门店库存的权限）比较特殊，不区分自营与区域权限，都是能看到总部以下
            if (currentOperId != "1001" && !superGrant)
            {
                // branchArr is placed directly inside IN(...), so it must be text that forms a
                // valid SQL value list.
                string branchArr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // Area login: without Look_Other_Stock the rows are limited to the granted
                // branches. Either way, only branches headed by '0000' and not of trade type '1'
                // are included.
                if (isAreaLogin)
                {
                    if (!stockGrant)
                    {
                        where.Append(" AND info.branch_no IN(" + branchArr + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        where.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                } //查询区域捞到的管辖的所有门店库存，包括单店也是
                else
                {
                    // Branch '0000' sees every branch headed by '0000' except trade type '1'. A
                    // branch that is itself a header sees the branches it heads, plus itself when
                    // its trade type is '1'. With Look_Other_Stock, a store sees non-type-1
                    // branches under its own header, and all non-'0000' non-type-1 branches when
                    // that header is '0000'. Otherwise it sees only its own branch.
                    if (currentBranchNo == "0000")
                    {
                        where.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                        }
                        else if (stockGrant)
                        {
                            //自营店
                            where.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                        }
                        else
                        {
                            where.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                        }
                    }
                }
            }
            #endregion
            #region 销售机构分类权限
            // When price data authorization is on, an operator with a brand grant is limited to
            // brands whose one- or two-character prefix, or whole code in 6bit mode, is in
            // drValues. A catalogue grant applies the same prefix test to the two-character class.
            // drValues is placed inside IN(...) as text. Any other grant type adds nothing. An
            // operator without a grant gets 1=2, which returns no rows.
            bool usePriceDataAuth = this.UsePriceDataAuthorization();
            DataRightType drt = default(DataRightType);
            string drValues = null;
            bool hasDataGrant = CheckDataGrant(currentOperId, out drt, out drValues);
            if (usePriceDataAuth)
            {
                if (hasDataGrant)
                {
                    if (drt == DataRightType.BrandDataRight)
                    {
                        string item_brand_lenStr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (item_brand_lenStr == "1")
                        {
                            where.AppendFormat(" AND (b.item_brand IN({0})) ", drValues);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", drValues);
                        }
                    }

                    else if (drt == DataRightType.CatalogueDataRight)
                        where.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", drValues);
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }
            #endregion
            // Only items with item_stock '1' are reported. Every collected fragment starts with
            // AND, which is why the clause begins with 1=1. The result is, for example, WHERE 1=1
            // AND i.item_stock = '1' AND s.item_no LIKE @item_no GROUP BY …
            string wherecondition = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", where.ToString());
            string sql = string.Format(v_sql, wherecondition);
            return sql;
        }
        /// <summary>
        /// 获取门店信息
        /// </summary>
        /// <returns></returns>
        List<t_bd_branch_info> GetBranchInfo()
        {
            // Branch numbers of exactly four characters are the rows that the report's
            // four-character prefix joins match against. Values are trimmed, and a null or empty
            // table gives an empty list.
            List<t_bd_branch_info> infos = new List<t_bd_branch_info>();
            string sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    t_bd_branch_info info;
                    foreach (DataRow dr in dt.Rows)
                    {
                        info = new t_bd_branch_info();
                        info.branch_no = dr["branch_no"].ToString().Trim();
                        info.branch_clsno = dr["branch_clsno"].ToString().Trim();
                        info.trade_type = dr["trade_type"].ToString().Trim();
                        infos.Add(info);
                    }
                }
            }
            return infos;
        }

        /// <summary>
        /// sql参数值拼装
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            // Each parameter is added under the same key test GetSqlString uses, so names and
            // presence match the placeholders it emits. Most text values get a trailing % for
            // prefix LIKE. Stock bounds are passed as decimals.
            List<SqlParameter> p_list = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // This reads the same settings as GetSqlString, so the raw-value or prefix choice for
            // item_clsno and item_brand follows the same branch there.
            string v_string_more_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (v_string_more_sel == "1")
                {
                    p_list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    p_list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string v_sql_brand_flag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (v_string_more_sel == "1")
                {
                    p_list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (v_sql_brand_flag == "1")
                {
                    p_list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    p_list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stcokLess = conditions["stock_less"].ToObject<decimal?>();
                if (stcokLess != null)
                {
                    p_list.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stockMore = conditions["stock_more"].ToObject<decimal?>();
                if (stockMore != null)
                {
                    p_list.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            // @supcust_no is always added, even when the key is absent, and then its value is "%".
            // A value starting with '[' and containing ']' is cut to the text between them for an
            // exact match. "[S001]Acme" gives IndexOf(']') of 5 and Substring(1, 4), which is
            // "S001". Any other value is used as a prefix.
            string supcust_no_str = conditions.ContainsKey("supcust_no") ? conditions["supcust_no"].ToObject<string>().Trim() : "";
            if ((supcust_no_str.IndexOf('[') == 0) && supcust_no_str.Contains('[') && supcust_no_str.Contains(']'))//如果存在调价使
            {
                supcust_no_str = supcust_no_str.Substring(1, supcust_no_str.IndexOf(']') - 1);
                p_list.Add(new SqlParameter("@supcust_no", supcust_no_str));
            }
            else
            {
                p_list.Add(new SqlParameter("@supcust_no", supcust_no_str + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                p_list.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // This runs last, so it receives every parameter added above.
            FilterExactQueryFields(conditions, p_list);
            return p_list;
        }

    }
}
