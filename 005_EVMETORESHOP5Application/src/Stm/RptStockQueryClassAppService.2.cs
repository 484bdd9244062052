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
    public class RptStockQueryClassAppService : BaseReportAppService<RptStockQueryClassDTO>
    {
        ISysSettingService _sysSetSrv = new SysSettingService();
        
        /// <summary>
        /// This works in two phases. It first runs the totals query over the filters from
        /// GetSqlCondtions, then builds the per-class query with those totals written in as
        /// constants. The method therefore hits the database before it returns its SQL.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";

            //总金额
            decimal totalCostAmt = 0;
            decimal totalSaleAmt = 0;
            bool hasDataGrant = true;
            List<string> lstConditions = GetSqlCondtions(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, ref hasDataGrant);

            // Without a data grant the totals stay 0, so both share columns come out as 0.00. The
            // per-class query is still built.
            if (hasDataGrant)
            {
                StringBuilder totalsb = new StringBuilder();
                // The retail total uses a LEFT JOIN to branch prices on the 4-character branch
                // prefix. A stock row without a price gives a null product, which SUM ignores.
                totalsb.Append("SELECT SUM(a.stock_qty * a.avg_cost) AS cost_amt, SUM(a.stock_qty * c.sale_price) AS sale_amt\r\nFROM t_im_branch_stock a WITH(NOLOCK)\r\nINNER JOIN t_bd_item_info b WITH(NOLOCK) ON a.item_no = b.item_no\r\nLEFT JOIN t_pc_branch_price c WITH(NOLOCK) ON a.item_no = c.item_no AND LEFT(a.branch_no, 4) = c.branch_no\r\n");

                // The first term gets WHERE and every later one AND. An empty list leaves the
                // totals query unfiltered.
                string flag = "WHERE";

                for (int i = 0; i < lstConditions.Count; i++)
                {
                    totalsb.AppendFormat("{0} {1}{2}", flag, lstConditions[i], Environment.NewLine);

                    flag = "AND";
                }

                using (DataTable dt = Repository.Database.SqlQueryForDatatable(totalsb.ToString(), System.Data.CommandType.Text, GetParams(conditions, null).ToArray()))
                {
                    // With no row, both totals stay 0, and the share columns become 0.00.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        totalCostAmt = Converter.Get<decimal>(dt.Rows[0]["cost_amt"], 0);
                        totalSaleAmt = Converter.Get<decimal>(dt.Rows[0]["sale_amt"], 0);
                    }
                }
            }

            // These "0"/"1" flags are spliced into the SQL CASE expressions as quoted literals, so
            // they must stay single characters.
            string rightType = "0";
            string otherStockRight = "0";
            string isAreaLoginStr = "0";

            // This is compared with left(s.branch_no,4), so only a 4-character branch number can
            // match the own-branch case.
            string branchNo = currentBranchNo;
            string operId = currentOperId;

            isAreaLoginStr = isAreaLogin ? "1" : "0";

            OperGrantService operGrantService = new OperGrantService();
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
            // A positive setting N becomes -N for DATEADD, so "30" keeps sheets whose work_date
            // falls within the last 30 days. A non-numeric, zero or negative setting falls back to
            // -14.
            if (int.TryParse(_sysSetSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out onthewaystock_day) && onthewaystock_day > 0)
            {
                onthewaystock_day = -onthewaystock_day;
            }
            else
            {
                onthewaystock_day = -14;
            }

            // Fixed at "1", so stpos_amt and the p join are always emitted. The counter join and
            // the sale_flag filter refer to alias p and need that join.
            string isShowSalePrice = "1";

            // The text starts with AND because it is appended right after the ON clause of the
            // info join, so it narrows that inner join rather than the WHERE. It applies only when
            // Look_Franchise_Stock is "0". Trade type "8" sees only its own branch; types other
            // than "8" and "0" lose type "8" branches; type "0" keeps all.
            string franchisePart = "\n";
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
            // class cost of 2,500.00 against a total of 10,000.00 gives 0.25. A zero total writes
            // the literal 0.00, so SQL never divides by zero.
            if (totalCostAmt != 0)
            {
                sb.AppendFormat("SUM(s.stock_qty * s.avg_cost) / {0:F2} AS stock_cost_per", totalCostAmt);
            }
            else
            {
                sb.Append("0.00 AS stock_cost_per");
            }

            if (totalSaleAmt != 0)
            {
                sb.AppendFormat(", SUM(s.stock_qty * p.sale_price) / {0:F2} AS stock_sale_per", totalSaleAmt);
            }
            else
            {
                sb.Append(", 0.00 AS stock_sale_per");
            }

            // Operator '1001' gets the plain sum. For everyone else, an area login gates every row
            // on rightType. Otherwise, rows whose 4-character branch prefix equals the operator's
            // branch use rightType, and all other rows use otherStockRight. A denied row adds 0 to
            // the quantity but still counts in stock_amt and nottax_amt.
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
                sb.Append("stpos_amt = SUM(s.stock_qty*p.sale_price),");
            }
            else
            {
                sb.Append("stpos_amt = 0.0000,");
            }

            //在途库存
            if (add_onthewaystock == "1")
            {
                // Denied rows still add their in-transit quantity to sum_stock_qty; only the
                // on-hand part is gated. The on_the_way_qty column here comes from the OTW join
                // below.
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
                // The columns stay present as zero NUMERIC(16,4) values, because GetSumSqlString
                // sums them whether the in-transit option is on or off.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // jc is the remaining limit quantity (limit_qty - real_qty) per branch and item. Plain
            // items count as themselves, and components of combine_sta '1' items count directly.
            // For combine_sta '4' the remainder rolls up to the main item divided by item_qty: 6
            // remaining with item_qty 3 gives 2. Element rows multiply: 2 with item_qty 3 gives 6.
            // An item_qty of 0 or less counts as 1. Only nonzero totals join.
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
                // Stock rows with no price row for their branch drop out of the categories here.
                // The totals query keeps them through a LEFT JOIN, so the totals can cover more
                // rows than the categories.
                sb.Append(" INNER JOIN t_pc_branch_price p  with(nolock) ON p.branch_no = info.branch_no AND p.item_no = s.item_no ");
            }

            sb.Append(@"
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand");
            sb.Append(" left join t_rm_counter o on p.counter_id=o.counter_id ");
            if (add_onthewaystock == "1")
            {
                // This counts open in-transit quantity as qty - qty2 on approved sheets with
                // order_status '0' or '3' inside the day window. DO sheets key on d_branch_no as
                // stored; MD sheets with db_no '-' key on its first 4 characters. It joins on
                // info.branch_no. The only placeholder in this text is {0}, consumed by this
                // AppendFormat.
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
", onthewaystock_day);
            }


            //Condition
            sb.Append(@"{0}
GROUP BY i.item_clsno,c.item_clsname ");


            // From here sql must hold exactly one brace pair, {0}, because string.Format runs over
            // the whole text at the end. Any other brace added before this point has to be
            // doubled.
            sql = sb.ToString();

            // Every term starts with " AND", which relies on the "WHERE 1=1" prefix added at the
            // end.
            StringBuilder sbSqlCondition = new StringBuilder();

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
                sbSqlCondition.Append(" AND  i.season_no = @season_id");
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Style 23 renders yyyy-mm-dd. GetParams adds no % to @online_year, so this LIKE
                // behaves as equality unless the user typed wildcards. The totals query uses '='.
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

            // With this setting at "1", item_clsno and item_brand hold ';'-separated lists. In
            // this query each entry is a prefix match ORed with the others, for example "A;B"
            // becomes like 'A%' or like 'B%'. The totals query uses an exact IN list instead.
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    string str_item_clsno = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] arr_item_clsno = str_item_clsno.Split(';');
                    string str_sql_item_clsno = "";
                    if (arr_item_clsno != null && arr_item_clsno.Length > 0)
                    {
                        for (int i = 0; i < arr_item_clsno.Length; i++)
                        {
                            if (i == 0)
                            {
                                // Quotes are doubled because the entry is written into the SQL
                                // text. An empty entry, as from a trailing ';', becomes like '%'
                                // and matches every class.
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
                                // An empty entry here likewise becomes like '%' and matches every
                                // brand.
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

            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                //零库存不显示
                sbSqlCondition.Append(" AND s.stock_qty <> 0");
            }

            // Items with sale_flag 2 are hidden only when obsolete_item is present and false; a
            // missing key hides nothing.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                //不含作废商品不显示
                sbSqlCondition.Append(" AND p.sale_flag <> 2");
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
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
            bool looOtherStock = _sysSetSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            // The visibility limits are skipped only for operator '1001' and for operators with
            // SuperGrant_flag set. grantBranch is written raw into IN(...), so it must already be
            // a quoted, comma-separated list.
            if (currentOperId != "1001" && !hasSpuerPrice)
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                if (isAreaLogin)
                {
                    if (!looOtherStock)
                    {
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
                        // A branch-header login sees the branches under it, plus itself when its
                        // own trade_type is '1'.
                        sbSqlCondition.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                    }
                    else
                    {
                        if (looOtherStock)
                        {
                            // With Look_Other_Stock on, a plain branch sees the non-'1' branches
                            // under its own header. If its header is '0000', it also sees every
                            // branch except '0000'.
                            sbSqlCondition.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                        }
                        else
                        {
                            sbSqlCondition.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                        }


                    }
                }

            }

            //商品资料权限同样授权到该库存查询
            bool priceDataAuthorization = UsePriceDataAuthorization();
            DataRightType dataRightType = default(DataRightType);
            string dataError = null;
            bool hasItemDataGrant = CheckDataGrant(currentOperId, ref dataRightType, ref dataError);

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
                            // This matches on the first 2 or the first 1 characters of the brand,
                            // so grant codes of either length work. Items without a brand row have
                            // a null b.item_brand and fall out.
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
                    // Operators with no item data grant get an empty report.
                    sbSqlCondition.Append(" AND 1=2");
                }
            }

            // sql went through AppendFormat only where the shares and the day window were built
            // in, so its one remaining {0} is filled here with the WHERE clause. If sbSqlCondition
            // is empty, no WHERE is emitted at all, and the i.item_stock = '1' filter only applies
            // together with at least one other condition.
            string finalSql = string.Format(sql, sbSqlCondition.Length > 0 ? string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", sbSqlCondition.ToString()) : "");

            return finalSql;
        }

        /// <summary>
        /// 获取查询条件语句
        /// </summary>
        List<string> GetSqlCondtions(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref bool hasDataGrant)
        {
            //打开多选查询参数设置,而且时库存查修
            bool stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0") == "1";
            // This builds the WHERE terms for the totals query over aliases a (stock), b (item)
            // and c (branch price). Here c is the price table, not the class table it is in the
            // main query. When no branch is left, it returns an empty list and sets hasDataGrant
            // to false.
            List<string> lstConditions = new List<string>();
            List<t_bd_branch_info> branchInfo = null;
            List<string> branch_no_list = new List<string>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("a.branch_no LIKE @branch_no"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("a.item_no LIKE @item_no"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.main_supcust LIKE @supcust_no"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.item_subno LIKE @item_subno"));
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.item_rem LIKE @item_rem"));
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.item_supcust LIKE @item_supcust"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.item_name LIKE @item_name"));
            }

            if (conditions.ContainsKey("stock_more"))
            {
                string strStock = conditions["stock_more"].ToString().Trim();
                if (strStock.Length > 0)
                {
                    decimal decStock = 0;
                    if (decimal.TryParse(strStock, out decStock))
                    {
                        // The parsed decimal is written into the SQL text; unparsable input adds
                        // no term.
                        lstConditions.Add(string.Format("a.stock_qty > {0}", decStock));
                    }
                }
            }

            if (conditions.ContainsKey("stock_less"))
            {

                string strStock = conditions["stock_less"].ToString().Trim();
                if (strStock.Length > 0)
                {
                    decimal decStock = 0;
                    if (decimal.TryParse(strStock, out decStock))
                    {
                        lstConditions.Add(string.Format("a.stock_qty < {0}", decStock));
                    }
                }
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("c.counter_id LIKE @rm_counter"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.year_no LIKE @year_no"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.season_no = @season_id"));
            }


            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                //零库存不显示
                lstConditions.Add(string.Format("a.stock_qty <> 0"));
            }

            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                //不含作废商品不显示
                lstConditions.Add(string.Format("c.sale_flag <> '2'"));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("CONVERT(CHAR(10), b.newprod_tiem, 23) = @online_year"));
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.fabric_no = @fabric_no"));
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.price_property = @price_property"));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                lstConditions.Add(string.Format("b.age_id = @age_id"));
            }

            if (conditions.ContainsKey("item_clsno"))
            {
                string strClsNo = conditions["item_clsno"].ToString().Trim();
                if (strClsNo.Length > 0)
                {
                    if (stock_quey_many_sel)
                    {
                        string[] brand_nos = strClsNo.Split(';');
                        // In the totals query the list entries match exactly through IN, while the
                        // main query matches them as prefixes.
                        strClsNo = string.Join(",", brand_nos.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        lstConditions.Add(string.Format("b.item_clsno IN ({0})", strClsNo));
                    }
                    else
                    {
                        lstConditions.Add(string.Format("b.item_clsno LIKE @item_clsno"));
                    }

                }
            }

            if (conditions.ContainsKey("item_brand"))
            {
                string strBrand = conditions["item_brand"].ToString().Trim();
                if (strBrand.Length > 0)
                {
                    if (stock_quey_many_sel)
                    {
                        string[] cls_nos = strBrand.Split(';');
                        strBrand = string.Join(",", cls_nos.Select(c => string.Format("'{0}'", c.Replace("'", "''"))));
                        lstConditions.Add(string.Format("b.item_brand IN ({0})", strBrand));
                    }
                    else
                    {
                        lstConditions.Add(string.Format("b.item_brand LIKE @item_brand"));
                    }

                }
            }

            // exactFields naming "branch_clsno" switches from a prefix match to an exact match.
            // The match runs in memory over 4-character branches only.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                List<string> exactFields = new List<string>();
                if (conditions.ContainsKey("exactFields"))
                {
                    exactFields = conditions["exactFields"].ToObject<List<string>>();
                }

                if (branchInfo == null)
                {
                    branchInfo = GetBranchInfo();
                }

                string bcls_no = conditions["branch_clsno"].ToString().Trim();
                List<string> lstBranchNo = new List<string>();
                if (exactFields.Contains("branch_clsno"))//精确查询
                {
                    lstBranchNo = branchInfo.Where(b => b.branch_clsno == bcls_no).Select(b => b.branch_no).ToList();
                }
                else
                {
                    lstBranchNo = branchInfo.Where(b => b.branch_clsno.StartsWith(bcls_no)).Select(b => b.branch_no).ToList();
                }

                // When no branch has the class, the report is empty. The list is cleared so no
                // partial terms are returned.
                if (lstBranchNo.Count == 0)
                {
                    lstConditions.Clear();
                    hasDataGrant = false;
                    return lstConditions;
                }
                branch_no_list.AddRange(lstBranchNo);
            }

            // A null grant list means no branch limit, while an empty list means no data.
            // Otherwise the class branches are narrowed by the grant: {0101,0102} against
            // {0102,0201} leaves {0102}.
            List<string> grantBranchList = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (grantBranchList != null)
            {
                if (grantBranchList.Count == 0)
                {
                    lstConditions.Clear();
                    hasDataGrant = false;
                    return lstConditions;
                }
                branch_no_list = branch_no_list.Count == 0 ? grantBranchList : branch_no_list.Intersect(grantBranchList).ToList();
                if (branch_no_list.Count == 0)
                {
                    lstConditions.Clear();
                    hasDataGrant = false;
                    return lstConditions;
                }
            }

            if (branch_no_list.Count > 0)
            {
                // Branch numbers are quoted here without doubling, and they are compared with the
                // 4-character prefix of a.branch_no.
                string strbrand_no_list = string.Join(",", branch_no_list.Select(b => string.Format("'{0}'", b)));
                lstConditions.Add(string.Format("LEFT(a.branch_no, 4) IN ({0})", strbrand_no_list));
            }

            return lstConditions;
        }
        /// <summary>
        /// This loads only branches with 4-character numbers, with values trimmed. It returns an
        /// empty list when there are no rows, so the callers' Where filters simply find nothing.
        /// </summary>
        List<t_bd_branch_info> GetBranchInfo()
        {
            List<t_bd_branch_info> branchInfo = new List<t_bd_branch_info>();
            string sql = "SELECT branch_no, branch_clsno, trade_type FROM t_bd_branch_info WITH(NOLOCK) WHERE LEN(branch_no) = 4";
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

        /// <summary>
        /// Each alias here must match a column name produced by GetSqlString. The share columns are
        /// not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// The same parameter list serves both the totals query and the per-class query. Apart from
        /// supcust_no, each parameter is added under the same non-blank test that adds its SQL
        /// term, so a term and its parameter must change together.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            //遍历条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns each LIKE into a prefix match; the user text itself is not
                // escaped for % or _.
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            // Unlike the other keys, supcust_no is read without a ContainsKey check, so conditions
            // must always carry it.
            string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
            // A value shaped like "[S01]X" is cut to "S01" and matched exactly, with no wildcard.
            // Anything else becomes a prefix match. "[]" yields an exact match on an empty string.
            // If ']' is missing, the whole text is used as a prefix.
            if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
            {
                supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                lstParams.Add(new SqlParameter("@supcust_no", supcust_no));
            }
            else
            {
                lstParams.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
            }

            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }


            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // In list mode the main query writes the entries into the SQL text itself, so this
                // value carries no wildcard.
                if (stock_quey_many_sel == "1")
                {
                    lstParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));

                }
                else
                {
                    lstParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

                }

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    lstParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (brand_one_level_6bit == "1")
                {
                    lstParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    lstParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stockless = conditions["stock_less"].ToObject<decimal?>();
                if (stockless != null)
                {
                    lstParams.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stockmore = conditions["stock_more"].ToObject<decimal?>();
                if (stockmore != null)
                {
                    lstParams.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }

            FilterExactQueryFields(conditions, lstParams);

            return lstParams;
        }

        /// <summary>
        /// item_clsno is one of the grouped columns, so it is always present for sorting.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }


    }
}
