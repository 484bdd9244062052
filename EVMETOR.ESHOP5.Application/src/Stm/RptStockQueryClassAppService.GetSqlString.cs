/*
 * Builds the T-SQL text for a stock report that sums branch stock per item class, and separately
 * loads the four-character branches. GetSqlString first runs a totals query over the stock and
 * price tables, filtered by the conditions from GetSqlCondtions and bound with GetParams, so each
 * class row can carry its share of the overall cost and retail value. It then reads operator
 * rights and system settings and pastes them into the main SELECT as quoted literals. It also adds
 * joins for pending stock and, optionally, in-transit stock, leaving one {0} placeholder. At the
 * end that placeholder is filled with a WHERE clause built from the request conditions, branch
 * scope and item data grants. The returned text still names @-parameters such as @item_no, and
 * these must be bound when it runs.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryClassAppService : BaseReportAppService<RptStockQueryClassDTO>
    {
        /// <summary>
        /// Every setting read in this class goes through this instance, passing a fallback value as
        /// the second argument, e.g. "0" for add_onthewaystock and "14" for add_onthewaystock_day.
        /// </summary>
        ISysSettingService _sysSetSrv = new SysSettingService();
        
        /// <summary>
        /// Returns the finished report SQL, but it also runs the totals query against the database
        /// while building it, so each call costs one round trip. Request conditions are read by
        /// key, and a key that is absent or blank after trimming adds no filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            //总金额
            decimal totalCostAmt = 0;
            decimal totalSaleAmt = 0;
            bool hasDataGrant = true;
            // GetSqlCondtions fills the filter list for the totals query and can clear
            // hasDataGrant. When it does, the totals query is skipped, both totals stay 0, and
            // both share columns become the literal 0.00.
            List<string> lstConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);

            if (hasDataGrant)
            {
                StringBuilder totalsb = new StringBuilder();
                // The totals query uses aliases a, b and c, so every entry of lstConditions must
                // be written against these aliases and not against the s, i and p of the main
                // query. Its price row is matched on the first four characters of the stock
                // branch.
                totalsb.Append("SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt, SUM(a.stock_qty * c.sale_price) AS sale_amt\r\nFROM t_im_branch_stock a WITH(NOLOCK)\r\nINNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\nLEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no\r\n");

                string flag = "WHERE";

                // The first condition gets WHERE and every later one gets AND, each on its own
                // line. For example, two conditions give "WHERE x" then "AND y". An empty list
                // leaves the totals unfiltered.
                for (int i = 0; i < lstConditions.Count; i++)
                {
                    totalsb.AppendFormat("{0} {1}{2}", flag, lstConditions[i], Environment.NewLine);

                    flag = "AND";
                }

                using (DataTable dt = Repository.Database.SqlQueryForDatatable(totalsb.ToString(), System.Data.CommandType.Text, GetParams(conditions, null).ToArray()))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Both sums ask for 0 as the fallback. A sum over no rows, or over rows
                        // whose LEFT JOIN found no price, comes back as NULL.
                        totalCostAmt = Converter.Get<decimal>(dt.Rows[0]["cost_amt"], 0);
                        totalSaleAmt = Converter.Get<decimal>(dt.Rows[0]["sale_amt"], 0);
                    }
                }
            }

            // These flags are "0" or "1" strings because they are pasted into the SQL as quoted
            // literals. Each CASE in the SELECT then compares two constants, so the branch taken
            // is fixed for the whole query and not chosen per row.
            string rightType = "0";
            string otherStockRight = "0";
            string isAreaLoginStr = "0";

            string branchNo = currentBranchNo;
            string operId = currentOperId;

            isAreaLoginStr = isAreaLogin ? "1" : "0";

            OperGrantService operGrantService = new OperGrantService();
            // HasStockRight governs stock of the operator's own branch, and HasOtherStockRight
            // governs stock of other branches in the branch-login case of the CASE expressions
            // below.
            bool isStockRight = operGrantService.HasStockRight(operId);
            bool isOtherStockRight = operGrantService.HasOtherStockRight(operId);
            if (isStockRight)
            {
                rightType = "1";
            }
            if (isOtherStockRight)
            {
                otherStockRight = "1";
            }

            string add_onthewaystock = _sysSetSrv.GetSystemValByVarId("add_onthewaystock", "0");
            int onthewaystock_day;
            // For example, a setting of "7" becomes -7 and is used as DATEADD(day, -7, GETDATE()).
            // A setting of "0", a negative number or non-numeric text all fall back to -14.
            if (int.TryParse(_sysSetSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out onthewaystock_day) && onthewaystock_day > 0)
            {
                onthewaystock_day = -onthewaystock_day;
            }
            else
            {
                onthewaystock_day = -14;
            }

            string isShowSalePrice = "1";

            string franchisePart = "\n";
            // With Look_Franchise_Stock at "0", a trade type 8 branch sees only its own branch,
            // trade type 0 gets no extra filter, and any other type loses the trade type 8
            // branches. Otherwise franchisePart stays a bare newline. It is appended right after
            // the ON of the branch-info join, so its AND becomes part of that INNER JOIN
            // condition.
            if (_sysSetSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                // 分店查看加盟商库存权限(不勾选时)
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0")
                {
                    franchisePart = "\n AND info.trade_type <> '8' \n";
                }
                if (currentBranchTradeType == "8")
                {
                    franchisePart = $"\n AND info.trade_type = '8' AND info.branch_no='{currentBranchNo}' \n";
                }
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");

            // Each share is a fraction of the totals-query figure, not a percent. For example, a
            // class cost of 2,500.00 against a total of 10,000.00 gives 0.25. A total that rounds
            // to zero writes the literal 0.00, so SQL never divides by zero.
            if (Math.Round(totalCostAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                // {0:F2} writes the total into the SQL as a literal rounded to two places, e.g.
                // 10000.004 becomes 10000.00. That rounded figure is the divisor SQL uses.
                sb.AppendFormat("SUM(s.stock_qty * s.avg_cost) / {0:F2} AS stock_cost_per", totalCostAmt);
            }
            else
            {
                sb.Append("0.00 AS stock_cost_per");
            }

            if (Math.Round(totalSaleAmt, 2, MidpointRounding.AwayFromZero) != 0)
            {
                sb.AppendFormat(", SUM(s.stock_qty * p.sale_price) / {0:F2} AS stock_sale_per", totalSaleAmt);
            }
            else
            {
                sb.Append(", 0.00 AS stock_sale_per");
            }

            // Operator '1001' always gets the plain sum. For any other operator, an area login
            // shows stock only when rightType is '1'. A branch login counts its own branch's rows
            // (first four characters equal branchNo) under rightType and other branches' rows
            // under otherStockRight. For example, rightType '1', otherStockRight '0', 10 at the
            // own branch and 5 elsewhere give 10. large_qty repeats these rules in purchase units:
            // stock 24 with purchase_spec 12 gives 2.0000, while a spec of 1 or any spec <= 0
            // keeps the raw count. nottax_amt divides cost by 1 + purchase_tax, e.g. 113 at 0.13
            // gives 100.
            sb.Append(@",item_clsno = i.item_clsno,                         
                    item_clsname = c.item_clsname,                         

                    stock_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + isAreaLoginStr + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + rightType + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + branchNo + @"'
                                then  case '" + rightType + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + otherStockRight + @"' when '1' then s.stock_qty 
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
                    case when '" + operId + @"' <> '1001' then
                        case '" + isAreaLoginStr + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + rightType + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + branchNo + @"'
                                then  case '" + rightType + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end 
                                else   case '" + otherStockRight + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                end
                                )
                        end
                    else sum(CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                    end,
                    jcstock_amt = SUM(ISNULL(jc.jcstock_qty,0)*s.avg_cost),
                    jcstock_qty = SUM(ISNULL(jc.jcstock_qty,0)),");

            //零售额
            if (isShowSalePrice == "1")
            {
                // stpos_amt values stock at the sale price of the branch price row. The other
                // branch emits a constant so the column list has the same shape either way.
                sb.Append("stpos_amt = SUM(s.stock_qty*p.sale_price),");
            }
            else
            {
                sb.Append("stpos_amt = 0.0000,");
            }

            //在途库存
            if (add_onthewaystock == "1")
            {
                // This follows the same right rules as stock_qty, but hidden stock still adds the
                // in-transit quantity. For example, stock 10 with 4 in transit gives 14 with the
                // right and 4 without it. on_the_way_qty comes from the OTW join and is NULL on
                // stock rows it does not match, hence ISNULL.
                sb.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + isAreaLoginStr + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + rightType + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + branchNo + @"'
                                then  case '" + rightType + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + otherStockRight + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end      ");
            }
            else
            {
                // With in-transit stock off, both columns are still returned as typed zeros so the
                // result keeps its shape, and the OTW join is not added.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // jc turns each row of t_rm_tend_luggage_info into an open quantity, limit_qty minus
            // real_qty, with NULL real_qty counted as 0. Converted rows divide by item_qty and
            // mixed rows multiply by it, treating item_qty <= 0 as 1. So an open 6 with item_qty 3
            // gives 2 on the main item, or 18 on the component. Only nonzero totals join, on the
            // full stock branch_no. Unmatched rows count 0 in jcstock_qty and jcstock_amt.
            sb.Append(@" FROM t_im_branch_stock s  with(nolock)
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
                    INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4)  " + franchisePart);

            if (isShowSalePrice == "1")
            {
                // Being an INNER JOIN on the four-character branch and the item, this drops every
                // stock row that has no price row for that branch, from all columns.
                sb.Append(" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");
            }

            // c and b are LEFT JOINs, so a class with no t_bd_item_cls row still groups under its
            // item_clsno with a NULL name. The item data-grant filters below refer to these two
            // aliases.
            sb.Append(@"
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand");
            // This join reads p.counter_id, so it depends on the price join above. It supplies
            // o.counter_id for the rm_counter filter.
            sb.Append(" left join t_rm_counter o on p.counter_id=o.counter_id ");
            if (add_onthewaystock == "1")
            {
                // This counts open in-transit quantity as qty - qty2 on approved sheets with
                // order_status '0' or '3' inside the day window. DO sheets key on d_branch_no as
                // stored; MD sheets with db_no '-' key on its first 4 characters. It joins on
                // info.branch_no, to one stock row (the lowest branch_no) of the branch and item,
                // so it is counted once. The only placeholder in this text is {0}, consumed by
                // this AppendFormat.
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
    WHERE a.trans_no = 'MD' AND a.db_no = '-' AND a.approve_flag = '1'
    AND a.order_status IN ('0', '3')
    AND a.work_date >= DATEADD(day, {0}, GETDATE())
    GROUP BY LEFT(a.d_branch_no, 4), b.item_no ) t
  GROUP BY t.d_branch_no, t.item_no
) OTW ON info.branch_no = OTW.d_branch_no AND s.item_no = OTW.item_no
  AND s.branch_no = (SELECT MIN(x.branch_no) FROM t_im_branch_stock x WITH(NOLOCK) WHERE x.item_no = s.item_no AND LEFT(x.branch_no, 4) = info.branch_no)
", onthewaystock_day);
            }


            //Condition
            sb.Append(@"{0}
GROUP BY i.item_clsno,c.item_clsname ");


            // sql is now a format string for the closing string.Format. Any literal { or } added
            // above with plain Append would be read as a placeholder, so appended SQL must contain
            // no braces.
            sql = sb.ToString();

            // sbSqlCondition collects " AND ..." fragments. The WHERE 1=1 prefix added at the end
            // lets every fragment start with AND, whichever ones are present.
            StringBuilder sbSqlCondition = new StringBuilder();

            // Each text filter is added only when its key exists and its trimmed value is
            // non-empty. Its clause names a parameter such as @item_no, so the parameters supplied
            // when the query runs must cover every filter added here.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND s.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.item_subno LIKE @item_subno");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND o.counter_id LIKE @rm_counter");
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.item_supcust LIKE @item_supcust");
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND  i.year_no like @year_no");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is compared with =, not LIKE, so it matches one season code exactly.
                sbSqlCondition.Append(" AND  i.season_no = @season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 renders newprod_tiem as yyyy-mm-dd text, so @online_year is matched
                // against that text and a pattern on its leading year part selects by year.
                sbSqlCondition.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND s.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            // A setting of "1" turns the class and brand filters into ';'-separated lists whose
            // entries each match as a prefix. Otherwise each filter takes a single parameter.
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    string str_item_clsno = conditions["item_clsno"].ToObject<string>().Trim();
                    // For example, "01;02" yields AND ( i.item_clsno like '01%'  or i.item_clsno
                    // like '02%'). Entries are inlined with single quotes doubled. Split always
                    // returns at least one entry, so the parentheses are never empty.
                    string[] arr_item_clsno = str_item_clsno.Split(';');
                    string str_sql_item_clsno = "";
                    if (arr_item_clsno != null && arr_item_clsno.Length > 0)
                    {
                        for (int i = 0; i < arr_item_clsno.Length; i++)
                        {
                            if (i == 0)
                            {
                                str_sql_item_clsno += " i.item_clsno like '" + arr_item_clsno[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                str_sql_item_clsno += "  or i.item_clsno like '" + arr_item_clsno[i].Replace("'", "''") + "%'";
                            }
                        }
                    }

                    sbSqlCondition.Append(" AND ( " + str_sql_item_clsno + ") ");

                }
                else
                {
                    sbSqlCondition.Append(" AND i.item_clsno LIKE @item_clsno");
                }

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {

                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // The brand list is built exactly as the class list above, e.g. "A1;B2" matches
                // brands starting with A1 or B2.
                if (stock_quey_many_sel == "1")
                {
                    string str_item_brand = conditions["item_brand"].ToObject<string>().Trim();
                    string[] arr_item_brand = str_item_brand.Split(';');
                    string str_sql_item_brand = "";
                    if (arr_item_brand != null && arr_item_brand.Length > 0)
                    {
                        for (int i = 0; i < arr_item_brand.Length; i++)
                        {
                            if (i == 0)
                            {
                                str_sql_item_brand += " i.item_brand like '" + arr_item_brand[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                str_sql_item_brand += "  or i.item_brand like '" + arr_item_brand[i].Replace("'", "''") + "%'";
                            }
                        }
                    }
                    sbSqlCondition.Append(" AND ( " + str_sql_item_brand + ") ");
                }
                else
                {
                    // With brand_one_level_6bit at "1", the brand must equal @item_brand exactly.
                    // Otherwise it is matched with LIKE.
                    if (brand_one_level_6bit == "1")
                    {
                        sbSqlCondition.Append(" AND i.item_brand = @item_brand");
                    }
                    else
                    {
                        sbSqlCondition.Append(" AND i.item_brand LIKE @item_brand");
                    }

                }
            }

            // These bounds apply to each stock row before GROUP BY. So stock_less 5 drops branch
            // rows holding 5 or more, not classes whose total reaches 5. A value that converts to
            // a null decimal adds nothing.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stockless = conditions["stock_less"].ToObject<decimal?>();
                if (stockless != null)
                {
                    sbSqlCondition.Append(" AND s.stock_qty < @stock_less");
                }
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stockmore = conditions["stock_more"].ToObject<decimal?>();
                if (stockmore != null)
                {
                    sbSqlCondition.Append(" AND s.stock_qty > @stock_more");
                }
            }

            // This drops zero-stock rows before grouping, so a class whose rows are all zero
            // vanishes from the report.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                //零库存不显示
                sbSqlCondition.Append(" AND s.stock_qty <> 0");
            }

            // Only an explicit false adds the sale_flag filter. A missing key or true keeps those
            // price rows.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                //不含作废商品不显示
                sbSqlCondition.Append(" AND p.sale_flag <> 2");
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The request key fabric_id maps to the parameter @fabric_no, and pricefea_id
                // below maps to @price_property, so the bound parameters must use these names.
                sbSqlCondition.Append(" AND i.fabric_no = @fabric_no ");
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.price_property = @price_property ");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                sbSqlCondition.Append(" AND i.age_id = @age_id ");
            }


            ////分店查看不分店库存 1 可查看不分店 2 不可查看不分店
            bool hasSpuerPrice = _grantSrv.SuperGrant_flag(currentOperId);
            // Operator 1001 and operators passing SuperGrant_flag skip all branch scoping below.
            bool looOtherStock = _sysSetSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            if (currentOperId != "1001" && !hasSpuerPrice)
            {
                // The result of GetGrantBranch is inserted as-is inside IN( ), so it must already
                // be SQL list text.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (isAreaLogin)
                {
                    if (!looOtherStock)
                    {
                        // An area login without Look_Other_Stock sees only granted branches whose
                        // header is '0000' and whose trade_type is not '1'. With the setting on,
                        // the granted list is dropped and only the header and trade-type rule
                        // stays.
                        sbSqlCondition.Append(" AND info.branch_no IN(" + grantBranch + ")" + " and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        sbSqlCondition.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        sbSqlCondition.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                    else if (IsBranchHeader(currentBranchNo))
                    {
                        // A header branch sees the branches whose branch_header is its own code,
                        // plus itself when its trade_type is '1'.
                        sbSqlCondition.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                    }
                    else
                    {
                        if (looOtherStock)
                        {
                            // With Look_Other_Stock on, the branch sees every non-trade-type-1
                            // branch sharing its header. If its own header is '0000', it also sees
                            // every other non-trade-type-1 branch except '0000'.
                            sbSqlCondition.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                        }
                        else
                        {
                            // Without Look_Other_Stock, an ordinary branch sees only its own
                            // branch row.
                            sbSqlCondition.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                        }


                    }
                }

            }

            //商品资料权限同样授权到该库存查询
            bool priceDataAuthorization = UsePriceDataAuthorization();
            DataRightType dataRightType = default(DataRightType);
            string dataError = null;
            // On success, dataError carries the text placed inside IN( ) below.
            bool hasItemDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataError);

            // When UsePriceDataAuthorization is off, no item data filter is added. When it is on
            // with a grant type other than BRAND or CATEGORY, none is added either.
            if (priceDataAuthorization)
            {
                if (hasItemDataGrant)
                {
                    if (dataRightType == DataRightType.BRAND)
                    {
                        //品牌
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            sbSqlCondition.AppendFormat(" AND (b.item_brand IN({0})) ", dataError);
                        }
                        else
                        {
                            // Each granted code is tested against the first two and the first one
                            // characters. So a code '01' admits brands starting 01, and a code '1'
                            // admits brands starting 1.
                            sbSqlCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataError);
                        }
                    }
                    else if (dataRightType == DataRightType.CATEGORY)
                    {
                        //类别
                        sbSqlCondition.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataError);
                    }
                }
                else
                {
                    // 1=2 keeps the SQL valid but makes it return no rows for an operator without
                    // an item data grant.
                    sbSqlCondition.Append(" AND 1=2");
                }
            }

            // sql went through AppendFormat only where the shares and the day window were built
            // in, so its one remaining {0} is filled here with the WHERE clause, which always holds
            // the i.item_stock = '1' filter.
            string finalSql = string.Format(sql, string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sbSqlCondition.ToString()));

            return finalSql;
        }

        /// <summary>
        /// Loads every branch whose code has exactly four characters, trimming the three fields
        /// read, and returns an empty list when no rows come back.
        /// </summary>
        List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> branchInfo = new List<t_bd_branch_info>();
            string sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
            // The query takes no parameters, so the command runs with only its text and command
            // type.
            using (DataTable dt = Repository.Database.SqlQueryForDatatable(sql, System.Data.CommandType.Text))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    t_bd_branch_info branch;
                    foreach (DataRow dr in dt.Rows)
                    {
                        branch = new t_bd_branch_info();
                        branch.branch_no = dr["branch_no"].ToString().Trim();
                        branch.branch_clsno = dr["branch_clsno"].ToString().Trim();
                        branch.trade_type = dr["trade_type"].ToString().Trim();
                        branchInfo.Add(branch);
                    }
                }
            }
            return branchInfo;
        }


    }
}
