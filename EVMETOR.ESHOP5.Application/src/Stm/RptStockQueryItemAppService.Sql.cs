/*
 * Builds the T-SQL text and the matching SqlParameter list for a per-item stock report over
 * t_im_branch_stock. GetSqlString first assembles an aggregated SELECT whose quantity columns are
 * masked by the operator's stock rights. It then adds optional joins chosen by system settings,
 * leaves a {0} slot before the GROUP BY, and fills that slot with a WHERE clause built from the
 * request conditions and the operator's branch and data grants. GetParams supplies a value for
 * each @name that clause can contain, under the same conditions and the same settings
 * (stock_quey_many_sel, brand_one_level_6bit), so the two methods must change together.
 * GetSumSqlString returns totals over the query's column aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm.DtoModel;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryItemAppService : BaseReportAppService<RptStockQueryItemDTO>
    {


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            //默认没有库存数量权限
            string showStockQty = "0";
            //默认没有其他库存数量权限
            string showOtherStockQty = "0";
            //判断是否是区域经理用户登录
            string isAreaLoginString = "0";
            // The current branch code is compared with left(s.branch_no,4) in the quantity CASE
            // expressions. A stock row counts as "own" stock only when its first four characters
            // equal this value.
            string appendCurrentBranch = currentBranchNo;
            string appendOperId = currentOperId;

            //判断是否是区域经理用户登录
            isAreaLoginString = isAreaLogin ? "1" : "0";

            // Both right checks run once here, and their results become the '0'/'1' literals that
            // every masked quantity column tests.
            OperGrantService grantSrv = new OperGrantService();

            bool is_has_show_qty = grantSrv.HasStockRight(currentOperId);
            bool is_has_other_show_qty = grantSrv.HasOtherStockRight(currentOperId);

            // With the flag left at "0", the CASE expressions return 0 for every row of that kind,
            // so the column sums to 0 instead of hiding the row.
            if (is_has_show_qty)
            {
                showStockQty = "1";
            }
            if (is_has_other_show_qty)
            {
                showOtherStockQty = "1";
            }

            // Only the exact value "1" turns on the on-the-way joins and columns; any other value
            // takes the zero-column branch further down.
            string add_onthewaystock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");

            int stock_time;
            // The day count is negated so that it can be passed straight to DATEADD. For example,
            // "30" becomes -30, which counts sheets whose work_date falls within the last 30 days.
            if (int.TryParse(SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out stock_time) && stock_time > 0)
            {
                stock_time = -stock_time;
            }
            else
            {
                // A non-numeric, zero or negative setting falls back to the same 14-day window as
                // the default.
                stock_time = -14;
            }

            //库存查询时,显示其他可发货门店库存
            string show_send_goods_branch_flag = "0";//默认不显示
            // When this check is true, show_send_goods_branch_flag stays "0". That also disables
            // the send-branch join and the send-branch scope in the grant section below.
            bool isCentreHeader = new OperGrantService().IsEx_branchHeader(currentBranchNo);
            if (!isCentreHeader)
            {
                //查看可发货门店库存
                show_send_goods_branch_flag = SysSettingSrv.GetSystemValByVarId("sys_108", "0");
            }

            // This fragment is placed directly after the ON clause of the t_bd_branch_info join,
            // so it narrows that INNER JOIN rather than the WHERE clause. A bare newline adds no
            // condition.
            string show_other_item_branch = "\n";
            if (SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                // Trade types 0 and 1 keep the bare newline and see all branches. Any other type,
                // except 8, loses the branches whose trade_type is '8'.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    show_other_item_branch = "\n AND info.trade_type <> '8' \n";
                }
                // A trade type 8 branch sees, among trade type '8' branches, only its own. The
                // branch code is embedded as a literal.
                if (currentBranchTradeType == "8")
                {
                    show_other_item_branch = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }

            }
            #region Sql
            // Rights follow the same nesting in the masked columns (stock_qty, large_qty,
            // sum_stock_qty). Operator '1001' gets the plain sum. For other operators with area
            // login '1', the own-stock right decides for every row. Otherwise each row uses the
            // own-stock or other-stock right depending on its branch prefix. avg_price and
            // stpos_avg_price divide a total amount by the total quantity and yield 0 when that
            // quantity is 0. large_qty divides by purchase_spec unless the spec is 1 or ≤0: 24
            // units with a spec of 12 give 2.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"                                     
                    SELECT                        
                    item_no = s.item_no, 
                    item_name = i.item_name,
                    item_subno = i.item_subno,
                    item_rem = i.item_rem,
                    season_name=min(sn.season_name),year_no=min(i.year_no),newprod_tiem=CONVERT(VARCHAR(15), min(i.newprod_tiem), 23),
                    item_supcust = i.item_supcust,
                    unit_no = i.unit_no,
                    item_size = i.item_size,
                    item_clsno = i.item_clsno, 
                    item_brand = i.item_brand, item_picture=max(i.item_picture),
                    item_clsname = c.item_clsname, 
                    item_brandname = b.item_brandname,
                    purchase_spec = i.purchase_spec, 
                    stock_qty = 
                    case when '" + appendOperId + @"' <> '1001' then
                        case '" + isAreaLoginString + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + showStockQty + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + appendCurrentBranch + @"'
                                then  case '" + showStockQty + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + showOtherStockQty + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(s.stock_qty)
                    end,

                    stock_amt = SUM(s.stock_qty*s.avg_cost),  
                    avg_price = CONVERT(DECIMAL(16,4),(case when SUM(s.stock_qty)<>0 then SUM(s.stock_qty*s.avg_cost)/SUM(s.stock_qty) else 0 end),2),
                    nottax_amt = SUM((s.stock_qty*s.avg_cost)/(1+isnull(i.purchase_tax,0))),
                    --large_qty = SUM(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),                        
                    large_qty = 
                        case when '" + appendOperId + @"' <> '1001' then
                        case '" + isAreaLoginString + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + showStockQty + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + appendCurrentBranch + @"'
                                then  case '" + showStockQty + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                else   case '" + showOtherStockQty + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,

                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),
                    jcstock_qty = sum(isnull(jc.jcstock_qty,0)),
                    pro_code1 = s1.code_name, 
                    pro_code2 = s2.code_name, 
                    pro_code3 = s3.code_name, 
                    pro_code4 = s4.code_name, 
                    pro_code5 = s5.code_name, 
                    pro_code6 = s6.code_name,
                    item_subname=i.item_subname,stpos_amt = SUM(s.stock_qty*p.sale_price),stpos_avg_price =CONVERT(DECIMAL(16,4),(case when SUM(s.stock_qty)<>0 then SUM(s.stock_qty*p.sale_price)/SUM(s.stock_qty) else 0 end),2),");

            // The on_the_way_qty column read here only exists through the OTW join, which is
            // appended under the same test further down. The two blocks must stay gated by the
            // same flag. In sum_stock_qty, a masked own-stock right still shows the in-transit
            // part: with stock 5, in transit 3 and no right, the column gives 3.
            if (add_onthewaystock == "1")
            {
                sb.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + appendOperId + @"' <> '1001' then
                        case '" + isAreaLoginString + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + showStockQty + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + appendCurrentBranch + @"'
                                then  case '" + showStockQty + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + showOtherStockQty + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end");
            }
            else
            {
                // Zero-valued columns keep the same output columns when the feature is off, so the
                // totals from GetSumSqlString still find on_the_way_qty and sum_stock_qty.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // The result decides whether the third UNION branch of the jc subquery is emitted.
            bool is_have_trans_tmp = new SNSISS_IShop().checkExistTrans("mdm");

            // The jc subquery sums max_qty minus real_qty per branch and item. It draws on plain
            // items with no t_bd_item_combsplit row, and on component items whose comb item has
            // combine_sta '1'. After GROUP BY, each (branch, item) pair yields one row, so the
            // LEFT JOIN does not multiply stock rows.
            sb.Append(@" FROM t_im_branch_stock s with(nolock) 
                    LEFT JOIN
						 (
							 SELECT t.branch_no, t.item_no, convert(numeric(16,4),sum(jcqty)) as jcstock_qty FROM
							 (
								--普通管理库存的商品
								 SELECT a.branch_no, a.item_no, a.max_qty - isnull(real_qty,0) as jcqty
								   FROM t_im_branch_stock_custom a WHERE NOT EXISTS(SELECT 1 FROM t_bd_item_combsplit b WHERE a.item_no = b.item_no)
								   
								 UNION ALL
								 
								 --捆绑商品的成份商品
								  SELECT a.branch_no, a.item_no, a.max_qty - isnull(real_qty,0) as jcqty
								   FROM t_im_branch_stock_custom a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no 
														LEFT JOIN t_bd_item_combsplit c ON b.item_no = c.item_no
														INNER JOIN t_bd_item_info d ON d.item_no = c.comb_item_no AND d.combine_sta = '1'
								");
            // This branch maps a component's figure onto its comb item (combine_sta '4') by
            // dividing by item_qty, using 1 when item_qty is not positive. With max 10, real 4 and
            // item_qty 2, it contributes 3.
            if (is_have_trans_tmp)
            {
                sb.Append(@"
								UNION ALL
								
								--自动转货转为主商品
								 SELECT a.branch_no, c.comb_item_no as item_no, (a.max_qty - isnull(real_qty,0)) / (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
								   FROM t_im_branch_stock_custom a INNER JOIN t_bd_item_info b ON b.item_no = a.item_no 
														LEFT JOIN t_bd_item_combsplit c ON b.item_no = c.item_no
								
														INNER JOIN t_bd_item_info d ON d.item_no = c.comb_item_no AND d.combine_sta = '4'
														 
							   ");
            }
            // Element rows move the mixed item's figure onto each component by multiplying by
            // item_qty, so max 10, real 4 and item_qty 2 give 12. The price join is an INNER JOIN
            // on the four-character branch, so a stock row with no t_pc_branch_price row for that
            // branch and item drops out of the report.
            sb.Append(@"
								UNION ALL
																 
								--混售商品转化为成份商品库存
								SELECT a.branch_no, c.item_no as item_no, (a.max_qty - isnull(real_qty,0)) * (case when c.item_qty > 0 then c.item_qty ELSE 1 END) as jcqty
								   FROM t_im_branch_stock_custom a INNER JOIN t_bd_item_element c ON c.comb_item_no = a.item_no AND c.branch_no = LEFT(a.branch_no,4)
								) t
								GROUP by branch_no, item_no
						) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no 

                    INNER JOIN t_bd_item_info i ON s.item_no = i.item_no
					INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4)    
                        " + show_other_item_branch + @"
                    INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_season_code sn ON sn.season_id=i.season_no	
                    LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=i.pro_code1
                    LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=i.pro_code2
                    LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=i.pro_code3
                    LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=i.pro_code4
                    LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=i.pro_code5
                    LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=i.pro_code6 ");

            // The in-transit quantity is added to a single stock row per item and four-character
            // branch: the row with the lowest branch_no sharing that prefix. For example, if both
            // 0101 and 010101 hold the item, only the 0101 row carries it, so it is counted once.
            // The {0} here is the negative day offset; AppendFormat consumes it, so no brace
            // reaches the final Format call.
            if (add_onthewaystock == "1")
            {
                sb.AppendFormat(@" LEFT JOIN (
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
    WHERE (a.trans_no = 'MD' AND a.db_no = '-' OR a.trans_no in( 'DIO' ,'MI'))  AND a.approve_flag = '1'
    AND a.order_status IN ('0', '3')
    AND a.work_date >= DATEADD(day, {0}, GETDATE())
    GROUP BY LEFT(a.d_branch_no, 4), b.item_no ) t
  GROUP BY t.d_branch_no, t.item_no
) OTW ON info.branch_no = OTW.d_branch_no AND s.item_no = OTW.item_no
  AND s.branch_no = (SELECT MIN(x.branch_no) FROM t_im_branch_stock x WITH(NOLOCK) WHERE x.item_no = s.item_no AND LEFT(x.branch_no, 4) = info.branch_no)
", stock_time);
            }
            // For each branch_no, this join keeps the row with the highest id and only when that
            // row's send_status is '1'.
            if (show_send_goods_branch_flag == "1")
            {
                sb.Append(
@"
left join (
SELECT  i.* from t_im_rationallot_send_branch AS b 
    INNER JOIN (SELECT a.* FROM t_im_rationallot_send_branch AS a 
    INNER JOIN (select branch_no,MAX(id) as id
    from t_im_rationallot_send_branch GROUP BY branch_no) AS c ON a.id = c.id) AS i ON b.id = i.id
where i.send_status ='1'
 ) as r on r.branch_no=info.branch_no
                   
                   
");
            }

            // This {0} is the slot that the final string.Format fills with the WHERE clause. The
            // text above must therefore contain no other braces. The GROUP BY list must include
            // every non-aggregated column in the SELECT.
            sb.Append(@"{0}
GROUP BY s.item_no,i.item_name,i.item_subno,i.item_rem,i.item_supcust,
i.unit_no,i.item_size,i.item_clsno,i.item_brand,c.item_clsname,b.item_brandname,s1.code_name,s2.code_name,s3.code_name,s4.code_name,
s5.code_name,s6.code_name,i.item_subname,i.purchase_spec");
            #endregion

            // The query frame is captured before the builder is replaced, so the following appends
            // collect only filter fragments.
            sql = sb.ToString();

            // Every fragment added from here starts with AND, because the clause it joins begins
            // with "WHERE 1=1".
            sb = new StringBuilder();

            // This filter matches the full stock branch code by prefix, since GetParams appends
            // '%'. A four-character code therefore also selects its longer sub-branch codes.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND s.branch_no LIKE @branch_no");
            }

            //渠道分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Matches the stock item or the comb item of an element row for the branch.
                sb.Append(" AND ( s.item_no LIKE @item_no or EXISTS(SELECT 1 FROM t_bd_item_element ee WHERE ee.item_no = s.item_no and ee.branch_no = left(s.branch_no,4) and ee.comb_item_no LiKE @item_no)  )");
            }
            // The remaining LIKE filters are prefix matches, except item_name, which GetParams
            // wraps in '%' on both sides.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_subno LIKE @item_subno");
            }

            //判断多品类配置
            string stock_quey_many_sel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            // In multi-select mode, the value is split on ';' into OR'ed patterns
            // @item_clsno_0..n, and GetParams builds the same indexes from the same split. For
            // example, "01;02" gives two patterns, "01%" and "02%". A trailing ';' yields an empty
            // segment whose pattern "%" matches every class.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                //判断条件里是否含多品类种
                if (stock_quey_many_sel == "1")
                {

                    #region 库存查询开启多品类查询，转OR查询

                    string brand_str_and = "";
                    string brand_str = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] brand_arr = brand_str.Split(';');
                    brand_str_and = "";
                    if (brand_arr != null && brand_arr.Length > 0)
                    {
                        for (int i = 0; i < brand_arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                brand_str_and = brand_str_and + " i.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                brand_str_and = brand_str_and + "  or i.item_clsno like @item_clsno_" + i;
                            }
                        }
                    }
                    // The OR group is wrapped in parentheses so that it does not bind with the
                    // surrounding AND conditions.
                    sb.Append(" AND ( " + brand_str_and + ") ");

                    #endregion
                }
                else
                {
                    sb.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }
            // Multi-select takes precedence over the six-character brand setting. Only when
            // multi-select is off does that setting switch the filter to an exact match, with
            // GetParams then adding no '%'.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //判断是否启用6位一级品牌编码
                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                //判断多品类配置
                if (stock_quey_many_sel == "1")
                {

                    #region 库存查询开启多品类查询，转OR查询

                    string brand_str_and = "";
                    string brand_str = conditions["item_brand"].ToObject<string>().Trim();
                    string[] brand_arr = brand_str.Split(';');
                    brand_str_and = "";
                    if (brand_arr != null && brand_arr.Length > 0)
                    {
                        for (int i = 0; i < brand_arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                brand_str_and = brand_str_and + " i.item_brand like @item_brand_" + i;
                            }
                            else
                            {
                                brand_str_and = brand_str_and + "  or i.item_brand like @item_brand_" + i;
                            }
                        }
                    }
                    // The @item_brand_i names here must match the indexes GetParams creates from
                    // the same ';' split.
                    sb.Append(" AND ( " + brand_str_and + ") ");

                    #endregion
                }
                else if (brand_one_level_6bit == "1")
                {
                    sb.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND i.item_brand LIKE @item_brand");
                }
            }
            // The setting chooses which supplier column is matched. GetParams turns a bracketed
            // value into an exact pattern and any other value into a prefix.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                //判断是否启用进价供应商
                string sys_107 = SysSettingSrv.GetSystemValByVarId("sys_107", "0");
                if (sys_107 == "1")
                {
                    sb.Append(" AND i.purch_supcust LIKE @supcust_no");
                }
                else
                {
                    sb.Append(" AND i.main_supcust LIKE @supcust_no");
                }
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_rem LIKE @item_rem");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_name LIKE @item_name");
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.item_supcust LIKE @item_supcust");
            }
            if (conditions.ContainsKey("unit_no") && !string.IsNullOrEmpty(conditions["unit_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.unit_no LIKE @unit_no");
            }

            //卖场库存数量
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                // These quantity bounds, like only_validStock, sit in the WHERE clause before
                // GROUP BY. They filter individual branch stock rows, not item totals. An item
                // with rows of 2 and 8 under stock_less 5 keeps only the row with 2.
                if (conditions["stock_less"].ToObject<decimal?>() != null)
                {
                    sb.Append(" AND s.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>() != null)
                {
                    sb.Append(" AND s.stock_qty > @stock_more");
                }
            }
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>() == true)
            {
                sb.Append(" AND s.stock_qty <> 0");
            }
            // The filter applies only when the key is present and false. A missing key leaves
            // items with sale_flag 2 in the report.
            if (conditions.ContainsKey("obsolete_item") && conditions["obsolete_item"].ToObject<bool>() == false)
            {
                sb.Append(" AND p.sale_flag <> 2");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND i.year_no like @year_no ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is an exact match; GetParams adds no wildcard for it.
                sb.Append(" AND i.season_no=@season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // The online date is compared as yyyy-mm-dd text (style 23), so a year or a
                // year-month prefix matches.
                sb.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }
            // Operator '1001' and super-granted operators skip all branch scoping below and see
            // every branch that survives the join conditions.
            bool superO = _grantSrv.SuperGrant_flag(currentOperId);

            if (currentOperId != "1001" && !superO)
            {
                // The grant list is inserted raw into IN(...) and is used only on the area-login
                // path.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    // With Look_Other_Stock set to "1", an area login sees every branch.
                    if (SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") != "1")
                        sb.Append(" AND info.branch_no IN(" + grantBranch + ")");
                }
                else
                {
                    // branchInfo is dereferenced without a check, so this path depends on
                    // GetBranchInfo returning a record for the current branch.
                    var branchInfo = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService().GetBranchInfo(currentBranchNo);
                    // This path takes branches under the current header, plus send_branch_area
                    // values from send records with status '1' whose area matches a branch header
                    // of the current branch.
                    if ((branchInfo.trade_type == "1" && show_send_goods_branch_flag == "1"))
                    {
                        //区域公司（1、如果配置88查询不出本部门区域公司对应的门店，那么就查询88对应的门店库存（根据发货门店的区域配置）
                        sb.AppendFormat(
                        @" and (          info.branch_no in (
                        select branch_no from t_bd_branch_info where branch_header = '{0}'
                       UNION 
                        select r.send_branch_area  from t_im_rationallot_send_branch as r
                        inner join t_bd_branch_info as i on i.branch_header = r.send_branch_area
                        where i.branch_no = '{0}' and r.send_status = '1'
                        )   
                   
                   )"
                        , currentBranchNo);

                    }
                    else
                    {
                        // Branch "0000" sees the branches headed by "0000", except those with
                        // trade_type '1'.
                        if (currentBranchNo == "0000")
                        {
                            sb.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                        }
                        else if (branchInfo.branch_header == "0000")
                        {
                            #region 修改库存查询与系统选项（查看其他库存）配合使用
                            // A branch headed by "0000" sees the branches it heads, plus itself
                            // when its own trade_type is '1'. The next branch of the if-chain
                            // appends the same text for header branches.
                            sb.AppendFormat(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='{0}' or ( trade_type='1' and branch_no='{0}')) ", currentBranchNo);
                            #endregion

                        }
                        else if (IsBranchHeader(currentBranchNo))
                        {
                            #region 修改库存查询与系统选项（查看其他库存）配合使用
                            sb.AppendFormat(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='{0}' or ( trade_type='1' and branch_no='{0}')) ", currentBranchNo);
                            #endregion
                        }
                        else if (SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1")
                        {
                            // This path lets a branch see sibling branches under the same header,
                            // excluding trade_type '1'. When the header is "0000", it also sees
                            // every branch except "0000" and trade_type '1'.
                            sb.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=" +
                                      string.Format("(select branch_header from t_bd_branch_info where branch_no='{0}')", currentBranchNo) + "))");
                        }
                        else
                        {
                            // Without any wider right, the report is limited to the current branch
                            // itself.
                            sb.AppendFormat(@" and info.branch_no = '{0}' ", currentBranchNo);
                        }
                    }


                }
            }

            //统一控制价格授权
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // The grant check runs before the setting is tested. Its type and content are used
            // only when price data authorization is on.
            DataRightType right_type = default(DataRightType);
            string right_content = null;
            bool result = CheckDataGrant(currentOperId, out right_type, out right_content);
            if (usePriceDataAuth)
            {
                if (result)
                {
                   
                    if (right_type == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // right_content goes straight into IN(...) and must already be a SQL
                            // list of quoted codes. The test is on b.item_brand from the LEFT
                            // JOIN, so items without a brand row fail it and are excluded.
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", right_content);
                        }
                        else
                        {
                            // In this mode, a brand matches when either its first two characters
                            // or its first character is in the granted list.
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", right_content);
                        }
                    }
                    else if (right_type == DataRightType.Cls)
                    {
                        // Class grants match the same way, on the first two characters or the
                        // first character of c.item_clsno.
                        sb.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", right_content);
                    }
                }
                else
                {
                    // When authorization is on but the operator has no data grant, this appended
                    // condition is always false, so the report returns no rows.
                    sb.Append(" AND 1=2");
                }
            }

            // Only items flagged item_stock '1' are ever reported. The "1=1" gives every collected
            // fragment an AND to attach to.
            string filSql = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sb.ToString());
            // Here the filter text is passed as a format argument, so braces inside it are not
            // parsed. Only the query frame in sql is scanned for placeholders.
            string finalSql = string.Format(sql, filSql);
            return finalSql;
        }



        /// <summary>
        /// Returns total expressions over the aliases that GetSqlString produces. Each name must
        /// match a column alias there. The two average-price columns are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,\r\n                     " +
                   "SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt)  AS nottax_amt ,SUM(stpos_amt) AS stpos_amt,\r\n                     " +
                   "SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Unlike the other text fields, the name is wrapped in wildcards on both sides, so
                // it matches anywhere in item_name.
                parameters.Add(new SqlParameter("@item_name", '%' + conditions["item_name"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("unit_no") && !string.IsNullOrEmpty(conditions["unit_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@unit_no", conditions["unit_no"].ToObject<string>().Trim() + "%"));
            }

            //渠道分类
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //判断 是否启用多品类选项
            string stock_quey_many_sel = sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Both @item_clsno and the indexed @item_clsno_i values are added. The SQL in this
                // mode refers only to the indexed names, and each indexed value gets a trailing
                // '%'.
                if (stock_quey_many_sel == "1")
                {

                    //如果开启多品类选项，不添加%通配符，前台控制的多品类，不添加前端转化
                    //这里加上 “；”的切割验证
                    parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] cls_arr = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < cls_arr.Length; i++)
                    {
                        parameters.Add(new SqlParameter("@item_clsno_" + i, cls_arr[i] + "%"));
                    }
                }
                else
                {

                    parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //判断是否启用6位一级品牌编码
                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    //如果开启多品类选项，不添加%通配符，前台控制的多品类，不添加前端转化
                    //这里加上 “；”的切割验证
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    // The split here must yield the same segment count as in GetSqlString, because
                    // the names are matched by index.
                    string[] brand_arr = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < brand_arr.Length; i++)
                    {
                        parameters.Add(new SqlParameter("@item_brand_" + i, brand_arr[i] + "%"));
                    }
                }
                else if (brand_one_level_6bit == "1")
                {
                    // No wildcard is added in six-character brand mode, matching the "="
                    // comparison in GetSqlString.
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between the
                // first '[' and the first ']', and matched without a wildcard. For example,
                // "[S001]name" gives "S001". Any other value becomes a prefix pattern.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            // The bounds are added as decimals only when the token converts to a non-null decimal?
            // — the same test that decides whether GetSqlString emits the comparison.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                if (conditions["stock_less"].ToObject<decimal?>() != null)
                {
                    parameters.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>() != null)
                {
                    parameters.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is passed without a wildcard, because its filter uses "=".
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                parameters.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + '%'));

            // A trailing '%' lets a short branch code also match longer stock branch codes that
            // begin with it.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }


            // This call runs after all the parameters above have been added, and receives the
            // conditions together with the complete list.
            FilterExactQueryFields(conditions, parameters);

            return parameters;
        }

    }
}
