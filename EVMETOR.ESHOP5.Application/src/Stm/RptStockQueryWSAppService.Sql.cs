/*
 * Builds the T-SQL text and the matching SqlParameter list for a stock query report that returns
 * one row per stock record with prices, amounts, optional purchase/sales statistics and optional
 * in-transit quantities. GetSqlString reads the operator's stock rights and system settings,
 * appends the SELECT columns, the FROM and JOIN clauses and a "{0}" placeholder, then fills that
 * placeholder with a WHERE clause built from the request conditions and from branch and data
 * permissions. GetParams must add a parameter for every @name that GetSqlString emits, under the
 * same condition checks, or the query fails on an undeclared variable. GetSumSqlString gives SUM
 * expressions over column aliases that the SELECT must keep producing.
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
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品库存查询(报表)
    /// </summary>
    public partial class RptStockQueryWSAppService : BaseGroupReportAppService<RptStockQueryWSDTO>
    {

        /// <summary>
        /// 组装Sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Branch "0000", or a branch whose GetIsSupVisible value is "1", counts as
            // headquarters; only then is the real supplier name selected, and other branches get
            // '****'.
            bool isHQBranch = false;
            BranchService svr2 = new BranchService();
            if (currentBranchNo == "0000" || svr2.GetIsSupVisible(currentBranchNo) == "1")
            {
                isHQBranch = true;
            }

            // These flags are spliced as quoted literals into SQL CASE expressions, so each must
            // stay exactly "0" or "1".
            string sCostPrice = "0";
            string sInPrice = "0";
            string sCanlookStock = "0";
            string sOtherCanlookStock = "0";
            string sisAreaLogin = "0";

            // The branch number is compared inside quoted SQL literals below, so single quotes are
            // doubled first.
            string localBranch = EscapeSqlLiteral(currentBranchNo);
            string operId = currentOperId;
            sisAreaLogin = (isAreaLogin ? "1" : "0");

            //库存权限查询
            OperGrantService configSrv = new OperGrantService();
            // HasStockRight governs stock quantities of the operator's own branch, or of every
            // branch for an area login; HasOtherStockRight governs quantities of the other
            // branches when the login is not an area login.
            var sCanlook = configSrv.HasStockRight(operId);
            var sOtherCanlook = configSrv.HasOtherStockRight(operId);

            if (sCanlook)
            {
                sCanlookStock = "1"; //有库存数量权限
            }

            if (sOtherCanlook)
            {
                sOtherCanlookStock = "1"; //有其它查看库存数量的权限
            }


            //系统数据库是否开启在线库存包含追加在途库存              
            string onthewaystock = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");

            int onthewaystockday;
            // The on-the-way window setting must parse as a positive integer and is negated for
            // DATEADD: "14" gives -14 and "30" gives -30, while "0", a negative number or text
            // falls back to -14, so sheets dated up to 14 days back count as in transit.
            if (int.TryParse(base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out onthewaystockday) && onthewaystockday > 0)
            {
                onthewaystockday = -onthewaystockday;  //-14
            }
            else
            {
                onthewaystockday = -14;
            }

            // Both flags are "1" here, so the cost-derived sale columns and the purchase-price
            // columns below are taken from their first branch.
            sCostPrice = "1";
            sInPrice = "1";

            StringBuilder sb = new StringBuilder();
            // In the stock_qty CASE, operator '1001' always sees s.stock_qty. For an area login
            // only the own-stock right decides. Otherwise a row whose first four branch characters
            // equal the login branch uses the own-stock right, and any other row uses the
            // other-stock right. A missing right shows 0 rather than dropping the row, so amounts
            // such as stock_amt still use the real quantity.
            sb.Append(@"SELECT 
                        branch_no = s.branch_no, 
                        branch_name = dbo.fn_get_branch_name(s.branch_no), 
                        item_no = s.item_no, 
                        item_name = i.item_name,
                        newprod_tiem= CONVERT(nvarchar(100), i.newprod_tiem, 23),
                        --stock_qty = s.stock_qty, 
                        sn.season_name,i.year_no,counter_name = o.counter_name,
                        stock_qty = 
                        case when '" + EscapeSqlLiteral(operId) + @"' <> '1001' then
                            case '" + sisAreaLogin + @"'
                            when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                            then
                            --库存数量(1001和操作员)             
                            case '" + sCanlookStock + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                        
                            when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                            then   
                            --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                 case when left(s.branch_no,4) = '" + localBranch + @"'
                                 then  case '" + sCanlookStock + @"'  when '1' then s.stock_qty 
                                                    when '0' then 0 end 
                                 else   case '" + sOtherCanlookStock + @"' when '1' then s.stock_qty 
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

            // The branch price overrides the item price when present. Example: sale price 100,
            // average cost 60, quantity 5 gives cj_price_rate (100-60)/100 = 0.4 and cj_amt
            // 500-300 = 200; a sale price of 0 yields a rate of 0 instead of a division by zero.
            if (sCostPrice == "1")
            {
                sb.Append(@"sale_price =ISNULL(p.sale_price, i.sale_price),case ISNULL(p.sale_price, i.sale_price) when 0 then 0 else ((ISNULL(p.sale_price, i.sale_price) - s.avg_cost)/ ISNULL(p.sale_price, i.sale_price)) end as cj_price_rate,
(ISNULL(p.sale_price, i.sale_price) * s.stock_qty  - s.stock_qty * s.avg_cost) as cj_amt,
                                    stock_sale = s.stock_qty * ISNULL(p.sale_price, i.sale_price),
                                    base_price = ISNULL(p.base_price, i.base_price), 
                                    stock_base = s.stock_qty * ISNULL(p.base_price, i.base_price),");
            }
            else
            {
                sb.Append(@"sale_price =CONVERT(NUMERIC(16,4),0),stock_sale = CONVERT(NUMERIC(16,4),0),base_price = CONVERT(NUMERIC(16,4),0),stock_base =CONVERT(NUMERIC(16,4),0),");
            }

            // in_price prefers the branch purchase price p.price over the item price, and stock_in
            // multiplies it by the raw stock quantity.
            if (sInPrice == "1")
            {
                sb.Append(@"in_price =ISNULL(p.price, i.price),
                                    stock_in = s.stock_qty * ISNULL(p.price, i.price),");
            }
            else
            {
                sb.Append(@"in_price =CONVERT(NUMERIC(16,4),0),stock_in = CONVERT(NUMERIC(16,4),0) , ");
            }

            // jcstock_amt and jcstock_qty are constant zeros, kept so the SUM in GetSumSqlString
            // finds those aliases.
            sb.Append(@" i.item_subno, i.item_rem, i.item_supcust, i.unit_no, i.item_size,
i.item_clsno, i.item_brand, i.item_picture, info.branch_clsno, c.item_clsname,
i.item_subname, i.main_supcust,
b.item_brandname, ba.branch_clsname, t1.fabric_name, t2.price_feature_name, t3.age_name,
0.00 as jcstock_amt, 0.00 as jcstock_qty,
s1.code_name as pro_code1, s2.code_name as pro_code2, s3.code_name as pro_code3,
s4.code_name as pro_code4, s5.code_name as pro_code5, s6.code_name as pro_code6,
");

            // The sup alias is joined only on the main supplier with supcust_flag 'S', so sup_name
            // is NULL when no such supplier exists.
            if (isHQBranch)
            {
                sb.Append("sup.sup_name, ");
            }
            else
            {
                sb.Append(@"'****' as sup_name, ");
            }

            //进销存相关字段
            if (conditions.ContainsKey("stat_pursale") && conditions["stat_pursale"].ToString().Trim() == "1")
            {
                // These columns read from the t4, t5 and t6 derived tables, which are joined only
                // under the same stat_pursale test further down; the two checks must stay
                // identical or the query references unknown aliases.
                sb.Append(@"t4.last_pi_date, ISNULL(t4.last_pi_qty, 0) as last_pi_qty, t4.first_pi_date,
ISNULL(t4.total_pi_qty, 0) as total_pi_qty, ISNULL(t4.total_pi_time, 0) as total_pi_time,
ISNULL(t5.week_sale_qty, 0) as week_sale_qty, ISNULL(t6.avg_sale_qty, 0) as avg_sale_qty, ");
            }
            else
            {
                // Without the statistics only total_pi_qty and total_pi_time are produced, because
                // GetSumSqlString sums exactly those two of the statistics columns.
                sb.Append(@"0.00 as total_pi_qty, 0 as total_pi_time, ");
            }

            //在途库存
            if (onthewaystock == "1")
            {
                // dcm_otw_qty comes from the OTW join of transfer sheets and pi_otw_qty from the
                // pio join of purchase orders, both added later under the same setting check.
                sb.Append("isnull(OTW.on_the_way_qty, 0) as dcm_otw_qty, isnull(pio.pi_otw_qty, 0) as pi_otw_qty, ");

                // sum_stock_qty repeats the visibility rules of the stock_qty CASE, but decided in
                // C#: when the operator lacks the needed right, the stock term is left out
                // entirely and the sum holds only in-transit quantities.
                if (operId == "1001")
                {
                    sb.Append("s.stock_qty + ");
                }
                else if (sisAreaLogin == "1")  //不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                {
                    if (sCanlookStock == "1")
                    {
                        sb.Append("s.stock_qty + ");
                    }
                }
                else if (sCanlookStock == "1" && sOtherCanlookStock == "1")
                {
                    sb.Append("s.stock_qty + ");
                }
                else if (sCanlookStock == "1" && sOtherCanlookStock == "0")  //库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                {
                    // With only the own-stock right and login branch 0101, a row for branch 0101xx
                    // contributes its stock, while a row for branch 0202 contributes 0.
                    sb.AppendFormat("case when left(s.branch_no, 4) = '{0}' then s.stock_qty else 0 end + ", localBranch);
                }
                else if (sCanlookStock == "0" && sOtherCanlookStock == "1")
                {
                    sb.AppendFormat("case when left(s.branch_no, 4) <> '{0}' then s.stock_qty else 0 end + ", localBranch);
                }

                // ISNULL turns items with no matching in-transit rows into 0, so the sum is never
                // NULL because of a missing join row.
                sb.Append("isnull(OTW.on_the_way_qty, 0) + isnull(pio.pi_otw_qty, 0) as sum_stock_qty ");
            }
            else
            {
                // Constant zeros keep the three aliases present for GetSumSqlString when
                // in-transit stock is off.
                sb.Append("0.00 as dcm_otw_qty, 0.00 as sum_stock_qty, 0.00 as pi_otw_qty ");
            }

            // Branch info and branch price join on the first four characters of the stock branch,
            // so sub-branch stock rows borrow their parent branch's info and price. The INNER JOIN
            // on t_pc_branch_price drops items that have no price row for that branch.
            sb.Append(@" FROM t_im_branch_stock s with(nolock)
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

            // t4 gives per item and branch the first and last purchase ('PI') dates, the total
            // purchase quantity, the count of distinct vouchers and the quantity of the last flow
            // (highest flow_id). t5 sums net sales (sale - return + gift) over the recent window.
            // t6 divides net sales since the first purchase by the days elapsed.
            if (conditions.ContainsKey("stat_pursale") && conditions["stat_pursale"].ToString().Trim() == "1")
            {
                // This fragment filters t_im_flow and t_rm_daysum by @item_no and @branch_no,
                // which GetParams adds as prefix patterns under the same non-empty checks.
                string sWhereStr08 = string.Empty;
                if (conditions.ContainsKey("item_no"))
                {
                    string itemNo = conditions["item_no"].ToString().Trim();
                    if (itemNo.Length > 0)
                    {
                        sWhereStr08 = "and item_no like @item_no ";
                    }
                }
                if (conditions.ContainsKey("branch_no"))
                {
                    string branchNo = conditions["branch_no"].ToString().Trim();
                    if (branchNo.Length > 0)
                    {
                        sWhereStr08 += "and branch_no like @branch_no ";
                    }
                }

                // Example: if today is day 10, yesterday is day 9 and the start is day 2; BETWEEN
                // includes both ends, so the week sales span eight calendar days.
                DateTime sYesterday = DateTime.Today.AddDays(-1d);  //昨日截至日期
                DateTime sBeginDate = sYesterday.AddDays(-7d);   //最近7日开始日期

                //每门店最后一次进货：数量，日期
                //最后一次进货 进货总次数 进货总数量 首次进货日期
                sb.AppendFormat(@"left join (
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
", sWhereStr08, sBeginDate, sYesterday, DateTime.Today);
            }

            //在途库存
            if (onthewaystock == "1")
            {
                // DO sheets are grouped by their full destination branch, while MD sheets with
                // db_no '-' are grouped by the first four characters of the destination. Both
                // count approved sheets with status '0' or '3' and the unreceived quantity qty -
                // qty2, and the join matches on the four-character info.branch_no.
                sb.AppendFormat(@"LEFT JOIN (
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
", onthewaystockday);

                // Approved purchase orders with status '0' or '1' whose valid_date is today or
                // later (today's date at 00:00:00) give the ordered but unreceived quantity per
                // exact stock branch and item.
                sb.AppendFormat(@"left join (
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

            // This placeholder is later replaced by the WHERE clause through string.Format, so the
            // SQL built so far must contain no other braces.
            sb.Append(@"{0} ");

            //以下是条件
            StringBuilder sqlWhere = new StringBuilder();
            // Each filter is added only when its condition key exists and is non-blank after
            // trimming, the same test GetParams uses, so a placeholder never lacks its parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND s.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND ( s.item_no LIKE @item_no)");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND o.counter_id LIKE @rm_counter");
            }
            //数组类型查询
            string cover_flag_six = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            // With the stock_quey_many_sel setting at "1", class and brand accept several values
            // separated by ';' and combine them with OR; otherwise a single prefix match is used.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (cover_flag_six == "1")
                {
                    string sValue = conditions["item_clsno"].ToObject<string>().Trim();//用户输入的条件值
                    // Example: "01;02" gives " i.item_clsno like @item_clsno_0  or i.item_clsno
                    // like @item_clsno_1", and GetParams binds "01%" and "02%". An empty segment,
                    // as in "01;", binds "%" and matches every class.
                    string[] sValStr = sValue.Split(';');//输入的条件值分割成数组
                    string sItemOrIn = "";//or 或in 条件
                    if (sValStr != null && sValStr.Length > 0)
                    {
                        for (int i = 0; i < sValStr.Length; i++)
                        {
                            if (i == 0)
                            {
                                sItemOrIn += " i.item_clsno like @item_clsno_" + i;
                            }
                            else
                            {
                                sItemOrIn += "  or i.item_clsno like @item_clsno_" + i;
                            }
                        }
                    }
                    // The OR list is wrapped in parentheses so it does not bind with the other AND
                    // conditions.
                    sqlWhere.Append(" AND ( " + sItemOrIn + ") ");
                }
                else
                {
                    sqlWhere.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //键入的品牌与数据库完全匹配
                string cover_flag_brand = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // The multi-value mode takes precedence over the brand_one_level_6bit exact-match
                // setting, so with both on, brands are still matched by prefix.
                if (cover_flag_six == "1")
                {
                    string sValue = conditions["item_brand"].ToObject<string>().Trim();//用户输入的条件值
                    string[] sValStr = sValue.Split(';');//输入的条件值分割成数组
                    string sItemOrIn = "";//or 或in 条件
                    if (sValStr != null && sValStr.Length > 0)
                    {
                        for (int i = 0; i < sValStr.Length; i++)
                        {
                            if (i == 0)
                            {
                                sItemOrIn += " i.item_brand like @item_brand_" + i;
                            }
                            else
                            {
                                sItemOrIn += "  or i.item_brand like @item_brand_" + i;
                            }
                        }
                    }
                    sqlWhere.Append(" AND ( " + sItemOrIn + ") ");
                }
                else if (cover_flag_brand == "1")
                {
                    // Exact brand match; GetParams binds the trimmed value without a trailing "%"
                    // in this case.
                    sqlWhere.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    sqlWhere.Append(" AND i.item_brand LIKE @item_brand");
                }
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
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }
            // Bounds are strict: stock_less 10 keeps quantities below 10 and stock_more 10 keeps
            // quantities above 10, and both can be combined to give a range.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    sqlWhere.Append(" AND s.stock_qty < @stock_less");
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_more"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    sqlWhere.Append(" AND s.stock_qty > @stock_more");
                }
            }
            // When only_validStock is true, zero-quantity rows are removed; negative stock still
            // passes.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                sqlWhere.Append(" AND s.stock_qty <> 0");
            }
            // Items with sale_flag 2 are excluded only when obsolete_item is present and false; a
            // missing key keeps them.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                sqlWhere.Append(" AND p.sale_flag <> 2");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.year_no like @year_no ");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.season_no=@season_id");
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 120 renders the launch date as "yyyy-mm-dd hh:mi:ss", and @online_year is
                // a prefix pattern, so a four-digit year matches every item launched in that year.
                sqlWhere.Append(" AND CONVERT(nvarchar(100), i.newprod_tiem, 120) like @online_year");
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The condition key fabric_id maps to the parameter @fabric_no, and pricefea_id
                // maps to @price_property; GetParams uses the same pairs.
                sqlWhere.Append(" AND i.fabric_no = @fabric_no ");
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.price_property = @price_property ");
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.age_id = @age_id ");
            }
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.build_date >= @build_bdate ");
            }
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND i.build_date <= @build_edate ");
            }

            //权限判断
            bool isSuper = _grantSrv.SuperGrant_flag(currentOperId);
            bool LookOtherStock = this.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";
            // Operator 1001 and super-grant operators skip branch restrictions entirely; every
            // other operator gets one of the branch filters below.
            if (currentOperId != "1001" && !isSuper)
            {
                // The grant branch list is concatenated straight into an IN clause for area
                // logins, so it must already be a valid SQL value list.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    if (!LookOtherStock)
                    {
                        // Area logins are limited to branches headed by '0000' and not of trade
                        // type '1'; without Look_Other_Stock they are further limited to their
                        // granted branches.
                        sqlWhere.Append(" AND info.branch_no IN(" + grantBranch + ") " +
            "and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        sqlWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // A non-super operator at headquarters sees every branch headed by '0000'
                    // except trade type '1'.
                    sqlWhere.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A branch that heads others sees the branches it heads, plus itself when its
                    // trade type is '1'.
                    sqlWhere.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + EscapeSqlLiteral(currentBranchNo) + "' or ( trade_type='1' and branch_no='" + EscapeSqlLiteral(currentBranchNo) + "')) ");
                }
                else
                {
                    if (LookOtherStock)
                    {
                        // With Look_Other_Stock on, a plain branch sees, when its own header is
                        // '0000', every branch except '0000' that is not trade type '1'; in any
                        // case it also sees the non-'1' branches sharing its header.
                        sqlWhere.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" +
                                        EscapeSqlLiteral(currentBranchNo) +
                                        "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + EscapeSqlLiteral(currentBranchNo) + "')))");
                    }
                    else
                    {
                        //单机查询当前门店的
                        sqlWhere.Append(" and info.branch_no = '" + EscapeSqlLiteral(currentBranchNo) + "' ");
                    }
                }
            }

            // CheckDataGrant runs whether or not price data authorization is on, but its result is
            // used only when the setting is on.
            bool usePriceDataAuth = this.UsePriceDataAuthorization();
            DataRightType rightType = default(DataRightType);
            string authData = null;
            var res = this.CheckDataGrant(currentOperId, out rightType, out authData);
            if (usePriceDataAuth)
            {
                if (res)
                {
                    if (rightType == DataRightType.商品大类权限)
                    {
                        //键入的品牌与数据库完全匹配
                        string cover_flag_brand = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // authData is inserted directly into the IN lists and must already be a
                        // comma-separated list of quoted codes.
                        if (cover_flag_brand == "1")
                        {
                            // With six-digit brand codes the full brand must be in the list;
                            // otherwise the first one or two characters are compared, so a granted
                            // code "A" covers brands "A01" and "A12".
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", authData);
                        }
                        else
                        {
                            //一级品牌编码是一位或两位
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authData);
                        }

                    }
                    else if (rightType == DataRightType.商品类别权限)
                    {
                        // Category grants compare the first one or two characters of the item
                        // class, so a granted "01" covers classes "0101" and "0123".
                        sqlWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", authData);
                    }
                }
                else
                {
                    // When data authorization is on but no grant is found, the always-false
                    // condition returns an empty report instead of unfiltered data.
                    sqlWhere.Append(" AND 1=2");
                }
            }

            // Only items with item_stock = '1' are ever listed, and the leading 1=1 lets every
            // collected condition start with AND.
            string filter = string.Format(" WHERE 1=1 AND i.item_stock = '1'  {0}", sqlWhere.ToString());
            // The filter is passed as a format argument, so braces inside the WHERE text itself
            // are not interpreted.
            string sqlCondition = string.Format(sb.ToString(), filter);
            return sqlCondition;
        }

        /// <summary>
        /// 转义Sql字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles every single quote so the value stays inside one quoted SQL literal: "a'b"
            // becomes "a''b". A null input stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取执行合计的SQL语句
        /// </summary>
        /// <returns>合计的SQL语句</returns>
        protected override string GetSumSqlString()
        {
            // Every alias here must be produced by GetSqlString in all branches, which is why zero
            // placeholders are emitted when statistics or in-transit stock are off.
            string sumSql =
                @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(stock_in) AS stock_in,
SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt,
SUM(dcm_otw_qty) AS dcm_otw_qty,SUM(pi_otw_qty) AS pi_otw_qty,SUM(sum_stock_qty) AS sum_stock_qty,
SUM(total_pi_qty) AS total_pi_qty, SUM(total_pi_time) AS total_pi_time";

            return sumSql;
        }

        /// <summary>
        /// 生成参数列表
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter mirrors a placeholder from GetSqlString and is added under the same
            // key and blank check, so the two methods must be changed together.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Most text filters become prefix patterns by appending "%": branch "01" matches
                // "01", "0101" and "01xx".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item names are matched anywhere in the name, "%" on both sides, unlike the other
                // prefix filters.
                sqlParams.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            string cover_flag_six = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (cover_flag_six == "1")
                {
                    // In multi-value mode each ';' segment becomes @item_clsno_0, @item_clsno_1
                    // and so on, in the same order and count as the OR list in GetSqlString.
                    sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    string[] clsValues = conditions["item_clsno"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < clsValues.Length; i++)
                    {
                        sqlParams.Add(new SqlParameter("@item_clsno_" + i, clsValues[i] + "%"));
                    }
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //键入的品牌与数据库完全匹配
                var cover_flag_brand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (cover_flag_six == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    string[] brandValues = conditions["item_brand"].ToObject<string>().Trim().Split(';');
                    for (int i = 0; i < brandValues.Length; i++)
                    {
                        sqlParams.Add(new SqlParameter("@item_brand_" + i, brandValues[i] + "%"));
                    }
                }
                else if (cover_flag_brand == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between them
                // and matched exactly: "[S001]Name" binds "S001" with no "%". Any other value is a
                // prefix pattern.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    sqlParams.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    sqlParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_more"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    sqlParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                var build_bdate = conditions["build_bdate"].ToString().Trim();
                var tempdatetime = new DateTime(1900, 1, 1);
                // An unparseable start date falls back to 1900-01-01, and only the date part is
                // bound, so the bound is inclusive from midnight.
                if (!DateTime.TryParse(build_bdate, out tempdatetime))
                {
                    tempdatetime = new DateTime(1900, 1, 1);
                }
                sqlParams.Add(new SqlParameter("@build_bdate", tempdatetime.Date));
            }
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                var build_edate = conditions["build_edate"].ToString().Trim();
                var tempdatetime = new DateTime(9999, 1, 1);
                if (!DateTime.TryParse(build_edate, out tempdatetime))
                {
                    tempdatetime = new DateTime(9999, 1, 1);
                }
                // The end date is moved to 23:59:59 on its day so items built during that day
                // still match; an unparseable value falls back to 9999-01-01 23:59:59.
                tempdatetime = new DateTime(tempdatetime.Year, tempdatetime.Month, tempdatetime.Day, 23, 59, 59);
                sqlParams.Add(new SqlParameter("@build_edate", tempdatetime));
            }

            // FilterExactQueryFields receives the conditions and the list only after every
            // parameter above has been added.
            this.FilterExactQueryFields(conditions, sqlParams);
            return sqlParams;
        }

    }
}
