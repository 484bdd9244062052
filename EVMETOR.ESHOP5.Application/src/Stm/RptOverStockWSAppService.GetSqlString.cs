/*
 * Builds the T-SQL text for an over-stock report that lists stock per branch and item, with
 * prices, optional purchase-in and sales history, optional in-transit quantities, and a
 * stock-to-sales ratio filter. The method first reads operator rights and system settings into
 * string flags, because those flags are spliced into the SQL as literals. It then builds the
 * SELECT list and joins in one builder, ending the text with a {0} placeholder, and builds the
 * WHERE conditions in a second builder. The final string.Format puts the WHERE clause into that
 * placeholder. The result still names parameters such as @item_no, @an_day and @an_qty, so the
 * command that runs it must bind them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptOverStockWSAppService : BaseGroupReportAppService<RptOverStockWSDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Controls the sup_name column: when false, the supplier name is replaced by the
            // literal '****'.
            bool bsupcheck = false;
            var bSrv = new BranchService();
            // Branch "0000" always sees supplier names; any other branch needs GetIsSupVisible to
            // return "1".
            if (currentBranchNo == "0000" || bSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                bsupcheck = true;
            }

            #region 各种判断

            // These flags are "0"/"1" strings rather than bools because they are concatenated
            // straight into SQL CASE expressions and compared there as string literals.
            string isUse_salePrice = "0";
            string isUse_inPrice = "0";
            string isLook_stockQty = "0";
            string isLook_otherQty = "0";
            string isAreaLoginStr = "0";

            var b_branch_no = currentBranchNo;
            var opearId = currentOperId;
            isAreaLoginStr = isAreaLogin ? "1" : "0";

            // 是否有库存查看权限
            OperGrantService grantSrv = new OperGrantService();
            // HasStockRight governs quantities of the operator's own branch; HasOtherStockRight
            // governs quantities of other branches, matched below on the first four characters of
            // branch_no.
            bool haveStockRt = grantSrv.HasStockRight(opearId);
            bool haveOtherStockRt = grantSrv.HasOtherStockRight(opearId);

            if (haveStockRt)
            {
                // 库存数量
                isLook_stockQty = "1";
            }

            if (haveOtherStockRt)
            {
                // 其他门店库存数量
                isLook_otherQty = "1";
            }


            // In-transit quantities are added only when this setting is exactly "1".
            string add_onthewaystock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");
            int add_onthewaystock_day;
            // Converts the look-back window into a negative day offset for DATEADD. For example,
            // "14" gives -14 and "30" gives -30. A non-numeric value, zero or a negative number
            // falls back to -14.
            if (int.TryParse(SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out add_onthewaystock_day) && add_onthewaystock_day > 0)
            {
                add_onthewaystock_day = -add_onthewaystock_day;
            }
            else
            {
                add_onthewaystock_day = -14;
            }


            isUse_salePrice = "1";
            isUse_inPrice = "1";

            #endregion

            #region 库存

            // strB holds the SELECT, FROM and JOIN text. Its last piece ends with {0}, which the
            // final string.Format replaces with the WHERE clause.
            StringBuilder strB = new StringBuilder();

            // The stock_qty CASE masks quantities to 0 when rights are missing. Operator '1001'
            // always sees the real quantity. An area login uses only the own-stock right.
            // Otherwise, rows whose first four branch_no characters equal the login branch use the
            // own-stock right, and other rows use the other-stock right. For example, with login
            // branch "0102", a row for "010201" counts as own stock. stock_amt and nottax_amt are
            // computed from s.stock_qty directly.
            strB.Append(@"SELECT 
                        branch_no = s.branch_no, 
                        branch_name = dbo.fn_get_branch_name(s.branch_no), 
                        item_no = s.item_no, 
                        item_name = i.item_name,
                        newprod_tiem= CONVERT(nvarchar(100), i.newprod_tiem, 23),
                        --stock_qty = s.stock_qty, 
                        sn.season_name,i.year_no,counter_name = o.counter_name,
                        stock_qty = 
                        case when '" + opearId + @"' <> '1001' then
                            case '" + isAreaLoginStr + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            case '" + isLook_stockQty + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                 case when left(s.branch_no,4) = '" + b_branch_no + @"'
                                 then  case '" + isLook_stockQty + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 else   case '" + isLook_otherQty + @"' when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 end
                        
                            end
                        else s.stock_qty
                        end,
                        stock_amt = s.stock_qty*s.avg_cost,
                        nottax_amt = (s.stock_qty*s.avg_cost)/(1+isnull(i.purchase_tax,0)),
                        purchase_spec = i.purchase_spec,

                        --large_qty = (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END),
                        large_qty = 0.00,
                        cost_price = s.avg_cost,");

            // With the flag set to "1", sale and base prices come from the branch price row p and
            // fall back to the item master i when p's value is NULL.
            if (isUse_salePrice == "1")
            {
                strB.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),
                                    stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                    base_price = ISNULL(p.base_price, i.base_price), 
                                    stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price),");
            }
            else
            {
                strB.Append(@"sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),");
            }

            // Purchase price follows the same rule: p.price first, then i.price.
            if (isUse_inPrice == "1")
            {
                strB.Append(@"in_price =ISNULL(p.price, i.price),
                                    stock_in = s.stock_qty * ISNULL(p.price, i.price),");
            }
            else
            {
                strB.Append(@"in_price =CONVERT(NUMERIC(16,4),0),stock_in = CONVERT(NUMERIC(16,4),0) , ");
            }

            // The jcstock_* columns are fixed zeros. The pro_code1..6 names come from the s1..s6
            // base-code joins added in the FROM section.
            strB.Append(@" i.item_subno, i.item_rem, i.item_supcust, i.unit_no, i.item_size,
i.item_clsno, i.item_brand, i.item_picture, info.branch_clsno, c.item_clsname,
i.item_subname, i.main_supcust,
b.item_brandname, ba.branch_clsname, t1.fabric_name, t2.price_feature_name, t3.age_name,
0.00 as jcstock_amt, 0.00 as jcstock_qty,
s1.code_name as pro_code1, s2.code_name as pro_code2, s3.code_name as pro_code3,
s4.code_name as pro_code4, s5.code_name as pro_code5, s6.code_name as pro_code6,
");

            // Selects the real supplier name from the sup join, or a masked literal when bsupcheck
            // is false.
            if (bsupcheck)
            {
                strB.Append("sup.sup_name, ");
            }
            else
            {
                strB.Append("'****' as sup_name, ");
            }

            // This check must match the one at the t4/t5/t6 joins. The columns added here
            // reference those aliases, so adding one without the other would produce invalid SQL.
            // When disabled, only total_pi_qty and total_pi_time are emitted, as zeros.
            if (conditions.ContainsKey("stat_pursale") && ((object)conditions["stat_pursale"]).ToString().Trim() == "1")
            {
                strB.Append(@"t4.last_pi_date, ISNULL(t4.last_pi_qty, 0) as last_pi_qty, t4.first_pi_date,
ISNULL(t4.total_pi_qty, 0) as total_pi_qty, ISNULL(t4.total_pi_time, 0) as total_pi_time,
ISNULL(t5.week_sale_qty, 0) as week_sale_qty, ISNULL(t6.avg_sale_qty, 0) as avg_sale_qty, ");
            }
            else
            {
                strB.Append(@"0.00 as total_pi_qty, 0 as total_pi_time, ");
            }

            // sum_stock_qty is assembled as an optional visible-stock term plus distribution
            // in-transit (OTW) plus purchase in-transit (pio). The visible-stock term repeats the
            // masking logic of the stock_qty CASE.
            if (add_onthewaystock == "1")
            {
                strB.Append(@"isnull(OTW.on_the_way_qty, 0) as dcm_otw_qty, isnull(pio.pi_otw_qty, 0) as pi_otw_qty, ");

                // Operator '1001' always includes the branch's own stock in the total.
                if (opearId == "1001")
                {
                    //超级管理员有所有仓库的权限
                    strB.Append(@"s.stock_qty + ");
                }
                else if (isAreaLoginStr == "1")
                {
                    //区域管理员只能查区域之内的门店库存数量
                    if (isLook_stockQty == "1")
                    {
                        // An area login includes stock only with the own-stock right. Without it,
                        // the total is in-transit quantities alone.
                        strB.Append(@"s.stock_qty + ");
                    }
                }
                else
                    if (isLook_stockQty == "1" && isLook_otherQty == "1")
                    {
                        strB.Append(@"s.stock_qty + ");
                    }
                    else if (isLook_stockQty == "1" && isLook_otherQty == "0")
                    {
                        strB.AppendFormat(@"case when left(s.branch_no, 4) = '{0}' then s.stock_qty else 0 end + ", b_branch_no);
                    }
                    else if (isLook_stockQty == "0" && isLook_otherQty == "1")
                    {
                        strB.AppendFormat(@"case when left(s.branch_no, 4) <> '{0}' then s.stock_qty else 0 end + ", b_branch_no);
                    }

                // Completes the expression started above. ISNULL keeps rows that have no OTW or
                // pio match from turning the whole sum into NULL.
                strB.Append(@"isnull(OTW.on_the_way_qty, 0) + isnull(pio.pi_otw_qty, 0) as sum_stock_qty ");
            }
            else
            {
                // When in-transit quantities are off, the three columns are still emitted as
                // zeros, so the result shape stays the same.
                strB.Append(@"0.00 as dcm_otw_qty, 0.00 as sum_stock_qty, 0.00 as pi_otw_qty ");
            }

            // info joins on the first four characters of s.branch_no, so stock rows of
            // sub-locations attach to their parent branch. The INNER JOIN to t_pc_branch_price
            // drops any stock row that has no price row for that parent branch and item.
            strB.Append(@" FROM t_im_branch_stock s with(nolock)
INNER JOIN t_bd_item_info i with(nolock) ON s.item_no = i.item_no
INNER JOIN t_bd_branch_info info with(nolock) ON info.branch_no = left(s.branch_no,4)
INNER JOIN t_pc_branch_price p with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no
LEFT JOIN t_rm_counter o with(nolock) ON p.counter_id = o.counter_id
LEFT JOIN t_bd_item_cls c with(nolock) ON c.item_clsno = i.item_clsno 
LEFT JOIN t_bd_item_brand b with(nolock) ON b.item_brand = i.item_brand
LEFT JOIN t_bd_supcust_info sup with(nolock) ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
LEFT JOIN t_bd_season_code sn with(nolock) ON sn.season_id = i.season_no	
LEFT JOIN t_bd_branch_area ba with(nolock) ON ba.branch_clsno = info.branch_clsno
LEFT JOIN t_bd_base_code s1 with(nolock) ON s1.type_no = 'S1' AND s1.code_id = i.pro_code1
LEFT JOIN t_bd_base_code s2 with(nolock) ON s2.type_no = 'S2' AND s2.code_id = i.pro_code2
LEFT JOIN t_bd_base_code s3 with(nolock) ON s3.type_no = 'S3' AND s3.code_id = i.pro_code3
LEFT JOIN t_bd_base_code s4 with(nolock) ON s4.type_no = 'S4' AND s4.code_id = i.pro_code4
LEFT JOIN t_bd_base_code s5 with(nolock) ON s5.type_no = 'S5' AND s5.code_id = i.pro_code5
LEFT JOIN t_bd_base_code s6 with(nolock) ON s6.type_no = 'S6' AND s6.code_id = i.pro_code6
LEFT JOIN t_bd_fabric_code t1 with(nolock) ON i.fabric_no = t1.fabric_id
LEFT JOIN t_bd_price_feature_code t2 with(nolock) ON i.price_property = t2.price_feature_id
LEFT JOIN t_bd_age_group t3 with(nolock) ON i.age_id = t3.age_id
");

            // Adds the t4/t5/t6 derived tables that back the purchase and sales columns selected
            // earlier.
            if (conditions.ContainsKey("stat_pursale") && ((object)conditions["stat_pursale"]).ToString().Trim() == "1")
            {
                // queryCondStr narrows the derived tables with the same @item_no and @branch_no
                // parameters as the outer filter. It is inserted as {0} in three places, so all
                // three subqueries use the same narrowing.
                string queryCondStr = string.Empty;

                if (conditions.ContainsKey("item_no"))
                {
                    string temValue = ((object)conditions["item_no"]).ToString().Trim();
                    if (temValue.Length > 0) queryCondStr = "and item_no like @item_no ";
                }

                if (conditions.ContainsKey("branch_no"))
                {
                    string temValue = ((object)conditions["branch_no"]).ToString().Trim();
                    if (temValue.Length > 0) queryCondStr += "and branch_no like @branch_no ";
                }

                // For t5, the week runs from startDay to endDay, and BETWEEN includes both ends.
                // If today is the 10th, endDay is the 9th and startDay is the 2nd, which is eight
                // calendar days.
                DateTime lastDt = DateTime.Today;
                DateTime endDay = lastDt.AddDays(-1);
                DateTime startDay = endDay.AddDays(-7);
                // t4 finds the first and last PI date, total PI quantity and distinct voucher
                // count per item and branch, and takes last_pi_qty from the row with the highest
                // flow_id. t6 divides sales since the first PI by the inclusive day count up to
                // today. The +1 keeps that divisor at least 1 when the first PI is today.
                strB.AppendFormat(@"left join (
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
", queryCondStr, startDay, endDay, DateTime.Today);
            }

            // These two joins back the dcm_otw_qty, pi_otw_qty and sum_stock_qty columns selected
            // above, so both must be present whenever add_onthewaystock is "1".
            if (add_onthewaystock == "1")
            {
                // OTW adds up unreceived quantity (qty minus qty2) on approved sheets with status
                // 0 or 3 inside the day window. DO sheets are grouped by their destination branch.
                // MD sheets with db_no '-' are grouped by the first four characters of the
                // destination. The union is summed again, so both sources combine per branch and
                // item. It joins on info.branch_no, the 4-character parent.
                strB.AppendFormat(@"LEFT JOIN (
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
", add_onthewaystock_day);

                // pio adds up unreceived quantity on approved PO sheets with status 0 or 1 whose
                // valid_date is today or later. It joins on the full s.branch_no, not the parent
                // branch.
                strB.AppendFormat(@"left join (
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
            }

            // e takes each item and branch's row on its latest daysum date. f adds up sales over
            // the last @an_day days. g totals stock per item and 4-character branch. g is joined
            // with a comma, so the WHERE text must carry its join conditions. The trailing {0} is
            // where the WHERE clause goes.
            strB.Append(@" LEFT JOIN (select 
		y.branch_no,
		 y.item_no, 
		 y.oper_date,
		 (so_qty +pos_qty -pos_ret_qty +pos_send_qty) as sale_qty,
		 (so_amt + pos_amt-pos_ret_amt) as sale_amt,
		  avg_profit_amt as avg_profitamt 	
		  from t_da_jxc_daysum y 
		  where 1=1 
		  and y.oper_date = 
		  (select max(oper_date) from t_da_jxc_daysum temp where temp.item_no=y.item_no and temp.branch_no=y.branch_no)
		  ) as e ON e.branch_no = info.branch_no AND e.item_no = i.item_no LEFT JOIN
          (select 
		  branch_no,
		  item_no,
		  sum(so_qty +pos_qty -pos_ret_qty +pos_send_qty) as sale_qty,
		  sum(so_amt + pos_amt-pos_ret_amt) as sale_amt,
		  sum(avg_profit_amt) as avg_profitamt  
		  from t_da_jxc_daysum   
		  where oper_date >= convert(char(10),dateadd(day,-@an_day,getdate() ),121)  group by item_no,branch_no) as f ON f.branch_no = info.branch_no AND f.item_no = i.item_no,
(SELECT item_no,left(branch_no,4) as branch_no,sum(stock_qty) as stock_qty FROM t_im_branch_stock WHERE 1=1 group by item_no,left(branch_no,4) ) as g {0} ");


            // strWhere collects AND-prefixed conditions. The string.Format below wraps them behind
            // WHERE 1=1.
            StringBuilder strWhere = new StringBuilder();

            // 关联
            strWhere.Append(@"
			 and g.branch_no=info.branch_no 
             and i.item_no = g.item_no ");


            // 范围
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE patterns here contain no wildcards of their own, so any partial matching
                // depends on the bound parameter values.
                strWhere.Append(" AND s.branch_no LIKE @branch_no");
            }

            // item_no,item_subno,item_rem,item_name
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND ( s.item_no LIKE @item_no)");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_subno LIKE @item_subno");
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND o.counter_id LIKE @rm_counter");
            }

            // item_clsno:6
            // 如果勾选了“查询多选”则是全匹配的，否则是模糊匹配的
            var stockMoreSel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stockMoreSel == "1")
                {
                    var itemclsnoStr = conditions["item_clsno"].ToObject<string>().Trim();
                    // Example: "01;0203" becomes "i.item_clsno like '01%' or i.item_clsno like
                    // '0203%'". Single quotes are doubled because the values are spliced into the
                    // text. An empty piece, such as one from a trailing ';', yields like '%'.
                    string[] itemclsnos = itemclsnoStr.Split(new char[] { ';' });
                    string whereStr = "";
                    if (itemclsnos != null && itemclsnos.Length > 0)
                    {
                        for (int fori = 0; fori < itemclsnos.Length; fori++)
                        {
                            if (fori == 0)
                            {
                                whereStr += " i.item_clsno like '" + itemclsnos[fori].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                whereStr += "  or i.item_clsno like '" + itemclsnos[fori].Replace("'", "''") + "%'";
                            }
                        }
                    }
                    strWhere.Append(" AND ( " + whereStr + ") ");
                }
                else
                {
                    strWhere.Append(" AND i.item_clsno LIKE @item_clsno");//商品条件
                }
            }


            // item_brand:6 标签是品牌，实际上是品牌折扣分类
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When brand_one_level_6bit is "1" and multi-select is off, the brand must match
                // @item_brand exactly instead of by LIKE.
                string isNewItemBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stockMoreSel == "1")
                {
                    // This follows the same split-and-prefix scheme as item_clsno, applied to
                    // i.item_brand.
                    var itembrandStr = conditions["item_brand"].ToObject<string>().Trim();
                    string[] itembrands = itembrandStr.Split(new char[] { ';' });
                    string whereStr = "";
                    if (itembrands != null && itembrands.Length > 0)
                    {
                        for (int fori = 0; fori < itembrands.Length; fori++)
                        {
                            if (fori == 0)
                            {
                                whereStr += " i.item_brand like '" + itembrands[fori].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                whereStr += "  or i.item_brand like '" + itembrands[fori].Replace("'", "''") + "%'";
                            }
                        }
                    }
                    strWhere.Append(" AND ( " + whereStr + ") ");
                }
                else if (isNewItemBrand == "1")
                {
                    strWhere.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    strWhere.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            // supcust_no
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            // item_rem,item_name,item_supcust
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_supcust LIKE @item_supcust");
            }

            // branch_clsno
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // ISNULL lets branches with a NULL class be compared as an empty string instead of
                // being excluded by NULL.
                strWhere.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            // 库存数量范围
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                // The bound filter is added only when the value converts to a non-null decimal.
                decimal? stocl = (conditions["stock_less"].ToObject<decimal?>());
                if (stocl != null)
                {
                    strWhere.Append(" AND s.stock_qty < @stock_less");
                }
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>() != null)
                {
                    strWhere.Append(" AND s.stock_qty > @stock_more");
                }
            }

            // only_validStock
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                strWhere.Append(" AND s.stock_qty <> 0");
            }

            // obsolete_item 已淘汰 //废止
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                strWhere.Append(" AND p.sale_flag <> 2");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.year_no like @year_no ");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.season_no=@season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // newprod_tiem is formatted with style 120 (yyyy-mm-dd hh:mi:ss), so @online_year
                // is matched against that text.
                strWhere.Append(" AND CONVERT(nvarchar(100), i.newprod_tiem, 120) like @online_year");
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.fabric_no = @fabric_no ");
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.price_property = @price_property ");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.age_id = @age_id ");
            }

            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.build_date >= @build_bdate ");
            }

            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.build_date <= @build_edate ");
            }



            //只能查看自己的库存，数据权限控制
            bool super_grant_flag = _grantSrv.SuperGrant_flag(currentOperId);

            //获取是否可以查看其它门店 yes_no
            bool bLook_other_stock = (SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1");

            if (currentOperId != "1001" && !super_grant_flag)
            {
                // grantBranch is placed verbatim inside IN(...), so it must already be a list of
                // SQL literals.
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

                // An area login is limited to its granted branches unless Look_Other_Stock is "1".
                // In both cases only branches headed by '0000' with trade_type other than '1' are
                // included.
                if (isAreaLogin)
                {
                    // 区域登录用户，查看权限下的数据
                    if (!bLook_other_stock)
                    {
                        strWhere.Append(" AND info.branch_no IN(" + grantBranch + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        strWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    //总部门店盘点查询，应该直接调起所有的门店，并不局限这些
                    strWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    //市场，包括他身上的下属
                    strWhere.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                }
                else
                {
                    // An ordinary branch allowed to see other stock sees, when its own header is
                    // '0000', every branch except '0000' with trade_type other than '1'. It also
                    // sees non-trade_type-1 branches that share its header. Without that setting
                    // it sees only itself.
                    if (bLook_other_stock)
                    {
                        //门店可以查看其它库存时，可以查自己和其他门店
                        strWhere.Append(@" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo +
                                 @"') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                    }
                    else
                    {
                        strWhere.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                    }
                }
            }


            // When price-data authorization is on, the operator must have a brand or category
            // grant. Otherwise "1=2" makes the query return no rows.
            bool usePriceAuth = UsePriceDataAuthorization();
            DataRightType dataRight = default(DataRightType);
            string grantedObject = null;
            bool grantCheck = CheckDataGrant(currentOperId, out dataRight, out grantedObject);
            if (usePriceAuth)
            {
                if (grantCheck)
                {
                    if (dataRight == DataRightType.Brand)
                    {
                        //品牌
                        var isNewItemBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (isNewItemBrand == "1")
                        {
                            // grantedObject is inserted as-is into IN(...), so it must already be
                            // formatted as SQL literals.
                            strWhere.AppendFormat(" AND (b.item_brand IN({0})) ", grantedObject);
                        }
                        else
                        {
                            // Brand codes are matched on their first two or first one characters,
                            // so a grant of "A1" covers brand "A1xx".
                            strWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantedObject);
                        }
                    }
                    else if (dataRight == DataRightType.Category)
                    {
                        //分类
                        strWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantedObject);
                    }
                }
                else
                {
                    //必须授权才能查看
                    strWhere.Append(" AND 1=2");
                }
            }

            // The ratio filter keeps a row when total stock divided by recent sales is at least
            // @an_qty. With no or non-positive sales, the CASE yields @an_qty itself, so the row
            // passes. For example, with @an_qty 3 and sales 20, stock 60 gives 3 and is kept,
            // while stock 40 gives 2 and is dropped. Rows also need positive g stock and
            // i.item_stock = '1'.
            string whereSql = (strWhere.Length > 0 ? string.Format(" WHERE 1=1 AND i.item_stock = '1'  {0} and (case when isnull(f.sale_qty, 0) <= 0 then @an_qty else g.stock_qty / f.sale_qty end ) >= @an_qty and g.stock_qty > 0 ", strWhere.ToString()) : "");

            #endregion

            // Fills the {0} left at the end of strB. Any other brace in strB would make this
            // Format call fail, so text added to strB must contain none.
            string sqlCommand = string.Format(strB.ToString(), whereSql);

            return sqlCommand;
        }

    }
}
