/*
 * Builds the SQL text and the matching SqlParameter list for the stock report, in which the base
 * report service runs one row per branch stock record of items with stock tracking on.
 * GetSqlString reads system settings and the operator's stock rights, then fixes which columns,
 * joins and filters to emit. Those flags are written into the SQL text as literals, so the
 * database only takes one branch of each CASE. The FROM clause and joins are built first and end
 * with a "{0}" placeholder, and the WHERE text is formatted into that placeholder at the end.
 * GetParams must add a parameter for every "@name" that GetSqlString writes, under the same
 * condition tests, or the query fails with an undeclared variable.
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
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存查询统计(无组合)
    /// </summary>
    public partial class RptStockQueryWSNoneSubSumAppService : BaseReportAppService<RptStockQueryWSDTO>
    {

        #region BaseAppService成员

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region  /***供货商显示****/
            //设置 供货商是否显示  总部4位0000或者供应商可见记录1表示
            bool chkSupplyNo = false;
            // The supplier name column is shown when the login branch is "0000" or when
            // GetIsSupVisible returns "1" for it; the || stops the service call for "0000".
            // Otherwise the column is filled with '****'.
            BranchService branchSrc = new BranchService();
            if (currentBranchNo == "0000" || branchSrc.GetIsSupVisible(currentBranchNo) == "1")
            {
                chkSupplyNo = true;
            }
            #endregion

            // These flags stay strings because they are spliced into the SQL as quoted literals
            // ('0' or '1') and compared inside CASE expressions.
            string istock_flag = "0";
            string ostock_flag = "0";
            string area_flag = "0";

            string branch_no = currentBranchNo;
            string curr_oper = currentOperId;

            // An area login switches the stock quantity CASE to its area branch, which checks only
            // the own-stock right and ignores the other-stock right.
            if (isAreaLogin)
            {
                area_flag = "1";
            }

            // HasStockRight controls seeing stock at the login branch (istock_flag), and
            // HasOtherStockRight controls seeing stock at other branches (ostock_flag).
            OperGrantService ograntSrv = new OperGrantService();
            bool is_st_r = ograntSrv.HasStockRight(curr_oper);
            bool is_st_rOhter = ograntSrv.HasOtherStockRight(curr_oper);


            //1、登陆后从后台读取用户权限存储用户变量，
            //将用户的库存权限分两个变量存储 库存数量 是否有查看库存数量(1001和操作员)
            //库存数量，金额， 其它库存数量 其他库存金额是否有查看其他库存数量权限（总部操作员，1001不控制，
            //有所有的权限）

            if (is_st_r)
            {
                istock_flag = "1";
            }
            if (is_st_rOhter)
            {
                ostock_flag = "1";
            }

            #region 未在途查询天数

            //判断用户权限，加载未在途
            string add_onthewaystock_flag = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");

            //查询未在途查询天数，默认14天
            int on_the_way_day;
            // The setting is turned into a negative day offset for DATEADD. "14" becomes -14 and
            // "30" becomes -30. A setting that does not parse, such as "abc", or that is "0" or
            // negative also falls back to -14.
            if (int.TryParse(SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out on_the_way_day) && on_the_way_day > 0)
                on_the_way_day = -on_the_way_day;
            else
                on_the_way_day = -14;

            #endregion

            //加盟商库存商店流水设置
            string stock_price_flag = "1";//销售价、基价
            // Both price flags are set here and never changed in this method, so only the first
            // branch of each flag test below runs.
            string stock_inprice_flag = "1";//进价
            // managerMargin goes into the SQL right after the ON condition of the t_bd_branch_info
            // join, so it narrows that join and is not a WHERE filter. "\n" means no narrowing.
            string managerMargin = "\n";
            // With Look_Franchise_Stock at "0" (the default), the login branch trade type decides
            // the narrowing. Trade types "0" and "1" get none, "8" sees only its own branch among
            // trade-type-8 rows, and any other type sees every row except trade type '8'. With any
            // other setting value, nothing is narrowed.
            if (SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    managerMargin = "\n" + " AND info.trade_type <> '8' " + "\n";
                }
                if (currentBranchTradeType == "8")
                {
                    // currentBranchNo becomes part of mainSql, which later goes through
                    // String.Format. A brace in that value would be read as a format item when the
                    // final text is built.
                    managerMargin = string.Format("\n" + " AND info.trade_type = '8' AND info.branch_no='{0}' " + "\n", currentBranchNo);
                }
            }

            #region 未拆分单品主商品

            // mainSql holds SELECT, FROM and all joins. It is filled in a fixed order so that each
            // column and join fragment ends with the right separator (a trailing comma after each
            // column fragment, none after the last).
            StringBuilder mainSql = new StringBuilder();
            // stock_qty applies the rights. Operator '1001' always sees s.stock_qty. An area login
            // sees it only with istock_flag '1'. Anyone else sees it with istock_flag '1' when the
            // first four characters of s.branch_no equal the login branch, and with ostock_flag
            // '1' for other branches. Every other case gives 0. Example: a non-area operator at
            // branch "0102" with rights 1/0 sees stock for "0102" and for sub-branches such as
            // "010201", and 0 for "0305".
            mainSql.Append(@"                                       
                    SELECT 
                    branch_no = s.branch_no, 
                    branch_name = dbo.fn_get_branch_name(s.branch_no), 
                    item_no = s.item_no, 
                    item_name = i.item_name,i.item_picture,
                    sn.season_name,i.year_no,CONVERT(VARCHAR(15), i.newprod_tiem, 23) as newprod_tiem,
                    --stock_qty = s.stock_qty,   --原来
                    stock_qty = 
                    case when '" + curr_oper + "' <> '1001' then" + @"
                        case '" + area_flag + "'" + @"
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + istock_flag + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + branch_no + @"'
                                then  case '" + istock_flag + @"'" + " " + @" when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + ostock_flag + @"' when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                end
                        
                        end
                    else s.stock_qty
                    end,       

                    stock_amt = s.stock_qty*s.avg_cost,
                    nottax_amt = (s.stock_qty*s.avg_cost)/(1+isnull(i.purchase_tax,0)),
                    purchase_spec = i.purchase_spec,

                    --large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),
                    large_qty = case when '" + curr_oper + "' <> '1001' then" + @"
                        case '" + area_flag + "'" + @"
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + istock_flag + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                case when left(s.branch_no,4) = '" + branch_no + @"'
                                then  case '" + istock_flag + @"'" + " " + @" when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + ostock_flag + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                end
                        
                        end
                    else (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,
                    cost_price = s.avg_cost,");
            // sale and base prices come from the branch price row p first and from the item master
            // i when p's value is NULL. The stock_* columns multiply them by the stock quantity.
            if (stock_price_flag == "1")
            {
                mainSql.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),
                                        stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                        base_price = ISNULL(p.base_price, i.base_price), 
                                        stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price),");
            }
            else
            {
                mainSql.Append("sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),");
            }

            // in_price follows the same fallback, p.price first and then i.price.
            if (stock_inprice_flag == "1")
            {
                mainSql.Append(@"in_price =ISNULL(p.price, i.price),
                                        stock_in = s.stock_qty * ISNULL(p.price, i.price),");
            }
            else
            {
                mainSql.Append("in_price =CONVERT(NUMERIC(16,4),0),stock_in = CONVERT(NUMERIC(16,4),0),");
            }

            // jcstock_qty comes from the jc subquery and is 0 when no row joins. jcstock_amt
            // values it at the average cost of the stock row.
            mainSql.Append(@" i.item_subno, i.item_rem, i.item_supcust, i.unit_no, i.item_size,
i.item_clsno, i.item_brand, info.branch_clsno, c.item_clsname, b.item_brandname,
i.item_subname, i.main_supcust, ba.branch_clsname,
t1.fabric_name, t2.price_feature_name, t3.age_name,
ISNULL(jc.jcstock_qty,0) * s.avg_cost as jcstock_amt, ISNULL(jc.jcstock_qty,0) as jcstock_qty,
");

            // The sup_name column is always emitted under the same name, so the report columns do
            // not change with supplier visibility.
            if (chkSupplyNo == true)
            {
                mainSql.Append("sup.sup_name, ");
            }
            else
            {
                mainSql.Append("'****' as sup_name, ");
            }
            //2016-12-2 增加流入流出查询
            if (conditions.ContainsKey("stat_pursale") && conditions["stat_pursale"].ToString().Trim() == "1")
            {
                mainSql.Append(@"t4.last_pi_date, ISNULL(t4.last_pi_qty, 0) as last_pi_qty, t4.first_pi_date,
ISNULL(t4.total_pi_qty, 0) as total_pi_qty, ISNULL(t4.total_pi_time, 0) as total_pi_time,
ISNULL(t5.week_sale_qty, 0) as week_sale_qty, ISNULL(t6.avg_sale_qty, 0) as avg_sale_qty, ");
            }
            else
            {
                #region[少版本]
                // This branch emits only total_pi_qty and total_pi_time as constants. The other
                // flow columns are not present in this case.
                mainSql.Append(@"0.00 as total_pi_qty, 0 as total_pi_time, ");
                #endregion
            }

            //在途信息
            if (add_onthewaystock_flag == "1")
            {
                // dcm_otw_qty and pi_otw_qty come from the OTW and pio joins, which are added
                // below only when add_onthewaystock_flag is "1". The two tests must match.
                mainSql.Append("isnull(OTW.on_the_way_qty, 0) as dcm_otw_qty, isnull(pio.pi_otw_qty, 0) as pi_otw_qty, ");

                // sum_stock_qty is built as an optional stock term, then the two in-transit
                // quantities. The stock term follows the same rights as the stock_qty column, so
                // hidden stock does not leak into the total.
                if (curr_oper == "1001")
                {
                    mainSql.Append("s.stock_qty + ");
                }
                else if (area_flag == "1")
                {
                    if (istock_flag == "1")
                    {
                        mainSql.Append("s.stock_qty + ");
                    }
                }
                else
                {
                    // With neither right, no stock term is written and sum_stock_qty is only the
                    // in-transit quantities. Example: stock 5, OTW 3, pio 2 gives 10 with both
                    // rights, and gives 5 with neither.
                    if (istock_flag == "1" && ostock_flag == "1")
                    {
                        mainSql.Append("s.stock_qty + ");
                    }
                    else if (istock_flag == "1" && ostock_flag == "0")
                    {
                        // Own right only: stock counts where the branch prefix equals the login
                        // branch. The next case is the reverse and counts only other branches.
                        mainSql.AppendFormat("case when left(s.branch_no, 4) = '{0}' then s.stock_qty else 0 end + ", branch_no);
                    }
                    else if (istock_flag == "0" && ostock_flag == "1")
                    {
                        mainSql.AppendFormat("case when left(s.branch_no, 4) <> '{0}' then s.stock_qty else 0 end + ", branch_no);
                    }
                }
                mainSql.Append("isnull(OTW.on_the_way_qty, 0) + isnull(pio.pi_otw_qty, 0) as sum_stock_qty ");

            }
            else
            {
                // Constant zeros keep the column list the same when in-transit loading is off.
                mainSql.Append("0.00 as dcm_otw_qty, 0.00 as sum_stock_qty, 0.00 as pi_otw_qty ");

            }

            // jc sums limit_qty minus real_qty from four sources per branch and item. The first is
            // plain items with no combsplit row. The second is component items of combine_sta '1'
            // items, taken unchanged. The third rolls up to the combination item for combine_sta
            // '4', divided by item_qty. The fourth takes element components, multiplied by
            // item_qty. Example: limit 10, real 4, item_qty 2 gives 3 in the third source and 12
            // in the fourth. An item_qty of 0 or less counts as 1, which avoids a division by
            // zero. Rows whose total is 0 are dropped by the join condition. The branch join uses
            // the first four characters of s.branch_no, and the price join is INNER, so stock rows
            // without a branch price row are left out.
            mainSql.Append(@" FROM t_im_branch_stock s with(nolock)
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
INNER JOIN t_bd_item_info i with(nolock) ON s.item_no = i.item_no
INNER JOIN t_bd_branch_info info with(nolock) ON info.branch_no = left(s.branch_no,4) " + managerMargin +
@"INNER JOIN t_pc_branch_price p with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no
LEFT JOIN t_bd_item_cls c with(nolock) ON c.item_clsno = i.item_clsno 
LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand
LEFT JOIN t_bd_season_code sn with(nolock) ON sn.season_id = i.season_no	
LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
LEFT JOIN t_bd_branch_area ba with(nolock) ON ba.branch_clsno = info.branch_clsno 
LEFT JOIN t_bd_fabric_code t1 with(nolock) ON i.fabric_no = t1.fabric_id
LEFT JOIN t_bd_price_feature_code t2 with(nolock) ON i.price_property = t2.price_feature_id
LEFT JOIN t_bd_age_group t3 with(nolock) ON i.age_id = t3.age_id
");
            // lastPwhere reuses @item_no and @branch_no. GetParams adds both under the same
            // key-present and non-empty tests, so the names must stay the same. Each fragment
            // starts with "and" so it can follow the fixed trans_no test.
            if (conditions.ContainsKey("stat_pursale") && conditions["stat_pursale"].ToString().Trim() == "1")
            {
                string lastPwhere = string.Empty;
                if (conditions.ContainsKey("item_no"))
                {
                    string val = conditions["item_no"].ToString().Trim();
                    if (val.Length > 0)
                    {
                        lastPwhere = "and item_no like @item_no ";
                    }
                }
                if (conditions.ContainsKey("branch_no"))
                {
                    string val = conditions["branch_no"].ToString().Trim();
                    if (val.Length > 0)
                    {
                        lastPwhere += "and branch_no like @branch_no ";
                    }
                }
                // bDate is yesterday and eDate is eight days ago. Format item {1} is eDate and {2}
                // is bDate, so the t5 range is the seven-plus-one days ending yesterday. Example:
                // run on day 10 of a month, week_sale_qty sums day 2 through day 9.
                DateTime selectDate = DateTime.Today;
                DateTime bDate = selectDate.AddDays(-1), eDate = bDate.AddDays(-7);
                // t4 takes first and last PI dates, total quantity and the count of distinct
                // vouchers. last_pi_qty is the real_qty of the flow row with the highest flow_id.
                // t6 divides sales since the first PI date by the number of days up to today,
                // counting both ends. Example: a first PI nine days ago divides by 10. The date
                // format items are written as literals, and only lastPwhere carries parameters.
                mainSql.AppendFormat(@"left join (
  select a.item_no, a.branch_no, a.last_pi_date, a.total_pi_qty, a.total_pi_time, a.first_pi_date,
  b.real_qty as last_pi_qty
  from (
    select item_no, branch_no, min(oper_date) as first_pi_date,
    max(oper_date) as last_pi_date, max(flow_id) as last_flow_id,
    sum(real_qty) as total_pi_qty, count(distinct voucher_no) as total_pi_time
    from t_im_flow with(nolock)
    where trans_no = 'PI' {0}
    group by item_no, branch_no
  ) a
  inner join t_im_flow b with(nolock) on a.last_flow_id = b.flow_id
) t4 on i.item_no = t4.item_no and s.branch_no = t4.branch_no 
left join (
  select item_no, branch_no,
  sum(sale_qty - ret_qty + giv_qty) as week_sale_qty
  from t_rm_daysum with(nolock)
  where oper_date between '{1:yyyy-MM-dd}' and '{2:yyyy-MM-dd}' {0}
  group by item_no, branch_no
) t5 on i.item_no = t5.item_no and s.branch_no = t5.branch_no
left join (
  select a.item_no, a.branch_no,
  sum(b.sale_qty - b.ret_qty + b.giv_qty) / (datediff(dd, a.first_pi_date, '{3:yyyy-MM-dd}') + 1) as avg_sale_qty
  from (
    select item_no, branch_no, convert(char(10), min(oper_date), 23) as first_pi_date
    from t_im_flow with(nolock)
    where trans_no = 'PI' {0}
    group by item_no, branch_no
  ) a 
  inner join t_rm_daysum b with(nolock) on a.item_no = b.item_no and a.branch_no = b.branch_no
  where b.oper_date between a.first_pi_date and '{3:yyyy-MM-dd}'
  group by a.item_no, a.branch_no, a.first_pi_date
) t6 on i.item_no = t6.item_no and s.branch_no = t6.branch_no
", lastPwhere, eDate, bDate, DateTime.Today);
            }

            if (add_onthewaystock_flag == "1")
            {
                // OTW adds two in-transit sources, each limited to work_date on or after GETDATE()
                // plus the negative day offset. 'DO' sheets are grouped by the full destination
                // branch. 'MD' sheets with db_no '-' are grouped by its first four characters. The
                // join uses info.branch_no, the four-character branch, so only rows whose
                // destination equals that value match.
                mainSql.AppendFormat(@"LEFT JOIN (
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
", on_the_way_day);

                #region sql拼接 订货未在途
                // pio sums the open quantity (qty minus qty2) of approved 'PO' sheets with status
                // '0' or '1' whose valid_date is today or later. It joins on the full stock branch
                // number.
                mainSql.AppendFormat(@"left join (
  select a.branch_no, b.item_no, sum(b.qty - isnull(b.qty2, 0)) as pi_otw_qty
  from t_pm_sheet_master a with(nolock)
  inner join t_im_sheet_barcode_qty b with(nolock) on a.sheet_no = b.sheet_no
  where a.trans_no = 'PO'
  and a.approve_flag = '1'
  and a.order_status in ('0','1')
  and a.valid_date >= '{0:yyyy-MM-dd 00:00:00}'
  group by a.branch_no, b.item_no
) pio on s.branch_no = pio.branch_no and s.item_no = pio.item_no
", DateTime.Now);
                #endregion
            }

            // This is the single format item filled by the WHERE clause at the end. Every other
            // brace in mainSql was already used by AppendFormat, so none may be added as literal
            // text.
            mainSql.Append("{0} ");

            #endregion

            // searchSql collects the "AND ..." filters that go after "WHERE 1=1". Each filter
            // written with an @name needs the matching parameter from GetParams under the same
            // test.
            StringBuilder searchSql = new StringBuilder();

            #region 单品明细参数

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                searchSql.Append(" AND s.branch_no LIKE @branch_no");

            // Matches the item itself or, through an element row, its combination item.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                searchSql.Append(" AND ( s.item_no LIKE @item_no or EXISTS(SELECT 1 FROM t_bd_item_element ee WHERE ee.item_no = s.item_no and ee.branch_no = left(s.branch_no,4) and ee.comb_item_no LiKE @item_no)  )");

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.item_subno LIKE @item_subno");

            // When this setting is "1", class and brand filters accept several values separated by
            // ';', and each value becomes its own numbered parameter.
            string stock_query_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_query_many_sel == "1")
                {
                    string itemcls = conditions["item_clsno"].ToObject<string>().Trim();
                    // Example: "01;02" becomes " i.item_clsno like @item_clsno_0  or i.item_clsno
                    // like @item_clsno_1", wrapped in AND ( ... ). GetParams makes @item_clsno_0
                    // and @item_clsno_1 from the same split, so the numbering lines up. Split
                    // always returns at least one element, so the list is never empty here.
                    string[] itemcls_arr = itemcls.Split(';');
                    string itemclsno = "";
                    if (itemcls_arr != null && itemcls_arr.Length > 0)
                    {
                        for (int i = 0; i < itemcls_arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                itemclsno = itemclsno + " i.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                itemclsno = itemclsno + "  or i.item_clsno like @item_clsno_" + i;
                            }
                        }
                    }
                    searchSql.Append(" AND ( " + itemclsno + ") ");
                }
                else
                {
                    searchSql.Append(" AND i.item_clsno LIKE @item_clsno");
                }

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {//一级品牌0级查询
                // brand_one_level_6bit decides whether a single brand matches exactly ("1") or by
                // prefix. GetParams makes the same choice about adding "%".
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                if (stock_query_many_sel == "1")
                {
                    string temp_item_brand = conditions["item_brand"].ToObject<string>().Trim();
                    string[] temp_item_brand_arr = temp_item_brand.Split(';');
                    string itembrand = "";
                    if (temp_item_brand_arr != null && temp_item_brand_arr.Length > 0)
                    {
                        for (int i = 0; i < temp_item_brand_arr.Length; i++)
                        {
                            if (i == 0)
                            {
                                itembrand = itembrand + " i.item_brand like @item_brand_" + i;
                            }
                            else
                            {
                                itembrand = itembrand + "  or i.item_brand like @item_brand_" + i;
                            }
                        }
                    }
                    searchSql.Append(" AND ( " + itembrand + ") ");
                }
                else
                {
                    if (brand_one_level_6bit == "1")
                    {
                        searchSql.Append(" AND i.item_brand = @item_brand");
                    }
                    else
                    {
                        searchSql.Append(" AND i.item_brand LIKE @item_brand");
                    }
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.main_supcust LIKE @supcust_no");

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.item_rem LIKE @item_rem");

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.item_name LIKE @item_name");

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.item_supcust LIKE @item_supcust");

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                searchSql.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");

            // The numeric bounds are strict comparisons. A bound is added only when the value
            // converts to a decimal, and GetParams repeats the same checks.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                    searchSql.Append(" AND s.stock_qty < @stock_less");
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_more = conditions["stock_more"].ToObject<decimal?>();

                if (stock_more.HasValue)
                    searchSql.Append(" AND s.stock_qty > @stock_more");
            }
            // only_validStock true drops zero-stock rows. A missing key or false adds nothing.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
                searchSql.Append(" AND s.stock_qty <> 0");

            // obsolete_item must be present and false to exclude branch prices with sale_flag 2.
            // When the key is missing, nothing is filtered.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
                searchSql.Append(" AND p.sale_flag <> 2");

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.year_no like @year_no ");

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.season_no=@season_id");

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                searchSql.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year");

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.fabric_no = @fabric_no ");

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.price_property = @price_property ");

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                searchSql.Append(" AND i.age_id = @age_id ");

            if (conditions.ContainsKey("build_bdate") && !String.IsNullOrEmpty(conditions["build_bdate"].ToObject<String>().Trim()))
                searchSql.Append(" AND i.build_date >= @build_bdate ");

            if (conditions.ContainsKey("build_edate") && !String.IsNullOrEmpty(conditions["build_edate"].ToObject<String>().Trim()))
                searchSql.Append(" AND i.build_date <= @build_edate ");

            #endregion

            #region 查询权限

            // 判断是否超级用户(1001)
            bool isSuperGrant = _grantSrv.SuperGrant_flag(currentOperId);

            //LookOtherStock为1时，不用过滤门店（原来是1001看所有，否则区域看自已，门店看自己）。
            bool LookOtherStock = base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            // Operator '1001' and operators for whom SuperGrant_flag returns true get no branch
            // filter. For the rest the login type picks the scope. An area login is limited to its
            // granted branches unless Look_Other_Stock is on. Branch "0000" and the
            // Look_Other_Stock case see rows with branch_header '0000', excluding trade type '1'.
            // A header branch sees the branches under it plus itself if its trade type is '1'. Any
            // other branch sees only itself.
            if (currentOperId != "1001" && !isSuperGrant)
            {
                //用户与门店 权限关系
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    if (!LookOtherStock)
                    {
                        searchSql.Append(" AND info.branch_no IN(" + grantBranch + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        searchSql.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    searchSql.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    searchSql.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                }
                else if (LookOtherStock)
                {
                    // With Look_Other_Stock on, a plain branch whose header is '0000' sees every
                    // branch except '0000' with trade type other than '1'. Any plain branch also
                    // sees branches that share its header, again excluding trade type '1'.
                    searchSql.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                }
                else
                {
                    searchSql.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                }
            }

            //基价数据权限===Price_Data_Authorization
            bool isUsePriceGrant = UsePriceDataAuthorization();

            //获取数据权限，如品牌、商品类、商品系列等
            DataRightType rightType = new DataRightType();
            string cond = "";
            // CheckDataGrant returns whether the operator has a data grant and gives its kind and
            // an IN-list text. The list is used only when price data authorization is on.
            bool existGrant = CheckDataGrant(currentOperId, out rightType, out cond);
            if (isUsePriceGrant)
            {
                if (existGrant)
                {
                    if (rightType == DataRightType.P)
                    {//品牌
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            searchSql.AppendFormat(" AND (b.item_brand IN({0})) ", cond);
                        }
                        else
                        {
                            // Without exact brand matching, a brand passes when its first two or
                            // first one characters appear in the granted list, so a grant on a
                            // brand prefix covers the brands below it. Class grants at 606 use the
                            // same two- or one-character test.
                            searchSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", cond);
                        }
                    }
                    else if (rightType == DataRightType.I)
                    {//商品类
                        searchSql.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", cond);
                    }
                }
                else
                {
                    // When price data authorization is on but the operator has no grant, "1=2"
                    // makes the report return no rows.
                    searchSql.Append(" AND 1=2");
                }
            }

            #endregion

            // "WHERE 1=1" lets every collected filter start with AND, even when none was added.
            // Only items with item_stock '1' are listed.
            String itemWhere = string.Format(" WHERE 1=1  AND i.item_stock = '1' {0}", searchSql.ToString());

            // The WHERE text is passed as a format argument, not as format text, so braces in it
            // are copied as they are.
            string sql = String.Format(mainSql.ToString(), itemWhere);

            return sql;
        }


        /// <summary>
        /// 查找是否供应商
        /// </summary>
        /// <param name="supcust_no">供貨商號碼</param>
        /// <param name="supcust_flag">供应商类型</param>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when at least one supplier row has both the given number and flag. Both
            // values are sent as SqlParameters.
            var repository = new EvmetorRepository();

            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";

            var stockInfos = repository.Database.SqlQuery<EVMETOR.ESHOP5.Entity.t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();

            if (stockInfos.Count == 0)
            {
                return false;
            }
            return true;

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parList = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));

            string stock_query_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_query_many_sel == "1")
                {
                    // Every ';'-separated value gets its own @item_clsno_i with a trailing "%".
                    // The index order matches the OR list built in GetSqlString. Brands follow the
                    // same pattern at 690.
                    parList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] itemcls_arr = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < itemcls_arr.Length; i++)
                        parList.Add(new SqlParameter("@item_clsno_" + i, itemcls_arr[i] + "%"));
                }
                else
                {
                    parList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //一级品牌0级查询
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_query_many_sel == "1")
                {
                    parList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] item_brand_arr = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < item_brand_arr.Length; i++)
                        parList.Add(new SqlParameter("@item_brand_" + i, item_brand_arr[i] + "%"));
                }
                else
                {
                    if (brand_one_level_6bit == "1")
                    {
                        parList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        parList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                    }
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between the
                // first '[' and the first ']', with no "%", so the LIKE matches that exact number.
                // Example: "[A12]Some name" gives "A12". Any other value is matched as a prefix.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {

                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parList.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));

            #region 库存及商品属性参数

            string newprod_tiem;
            DateTime s;
            string newprod_tiemm;
            DateTime t;

            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                    parList.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_more = conditions["stock_more"].ToObject<decimal?>();

                if (stock_more.HasValue)
                    parList.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));



            // The condition key fabric_id feeds @fabric_no, and pricefea_id feeds @price_property,
            // matching the names GetSqlString writes.
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
                parList.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));

            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                //查询上架时间自
                newprod_tiem = conditions["build_bdate"].ToString().Trim();
                // A start date that does not parse falls back to 1900-01-01, so the lower bound
                // keeps every row. Only the date part is sent.
                if (!DateTime.TryParse(newprod_tiem, out s))
                    s = new DateTime(1900, 1, 1);
                parList.Add(new SqlParameter("@build_bdate", s.Date));
            }
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                //查询上架时间至
                newprod_tiemm = conditions["build_edate"].ToString().Trim();
                // An end date that does not parse falls back to 9999-01-01. The end is always
                // moved to 23:59:59 so the whole last day is included. Example: "2020-05-03"
                // becomes that day at 23:59:59.
                if (!DateTime.TryParse(newprod_tiemm, out t))
                    t = new DateTime(9999, 1, 1);
                t = new DateTime(t.Year, t.Month, t.Day, 23, 59, 59);
                parList.Add(new SqlParameter("@build_edate", t));
            }

            #endregion

            // FilterExactQueryFields receives the conditions and the completed list as the last
            // step, after every parameter above has been added.
            FilterExactQueryFields(conditions, parList);

            return parList;
        }

        #endregion


    }
}
