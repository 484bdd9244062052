/*
 * Builds the T-SQL text for the item stock summary report: one row per item, with stock quantity,
 * cost and sale amounts, large-unit quantity, a quantity from t_rm_tend_luggage_info and optional
 * in-transit stock, summed over every branch the query lets through. GetSqlString reads permission
 * flags and system settings first and splices them into the SELECT as string literals. It then
 * assembles the FROM/JOIN text with a {0} placeholder and builds a WHERE clause from the request
 * conditions and the operator's branch and data grants. Finally it fills the placeholder with
 * string.Format. GetSumSqlString supplies the total-row aggregates over the same column names the
 * SELECT produces.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品库存汇总表(item_stock_summary)
    /// </summary>
    public partial class RptItemStockSummaryAppService : BaseReportAppService<RptItemStockSummaryDTO>
    {
        /// <summary>
        /// Returns the finished SQL text. Filter values that arrive as conditions become @-named
        /// parameters, so the caller must bind a parameter for every fragment appended. Settings,
        /// flags and branch numbers are written directly into the text. The whole SELECT goes
        /// through string.Format at the end, so any literal brace added to it must be doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,  string currentBranchNo,  string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string result = string.Empty;
            // Each flag is kept as the string "0" or "1" because it is pasted into the SQL as a
            // quoted literal, and the CASE expressions compare it there.
            string storeGraintFlag = "0", otherGraintFlag = "0", onlyStore = "0", currentBranch = currentBranchNo, operId = currentOperId;
            onlyStore = isAreaLogin ? "1" : "0";//onlyStore为1代表只查区域经理授权的门店，否则就只用其当前门店，不授权之外门店数据

            OperGrantService operGrantService = new OperGrantService();
            // HasStockRight drives storeGraintFlag, which masks the current branch's stock.
            // HasOtherStockRight drives otherGraintFlag, which masks other branches' stock in the
            // stock_qty, large_qty and sum_stock_qty columns.
            var isGrantStore = operGrantService.HasStockRight(operId);
            var isGrantOtherStore = operGrantService.HasOtherStockRight(operId);
            if (isGrantStore)
            {
                storeGraintFlag = "1";
            }
            if (isGrantOtherStore)
            {
                otherGraintFlag = "1";
            }
            // Only the exact value "1" enables the in-transit column and its join; any other value
            // emits zero columns instead.
            var add_onthewaystock = SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0"); //在途库存，默认为0
            int add_onthewaystock_day = 0;
            // Normalises the look-back window to a negative day count for DATEADD. For example,
            // "7" gives -7, while "0", "-3" or a non-numeric value gives -14.
            if (!int.TryParse(SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out add_onthewaystock_day)) { add_onthewaystock_day = -14; }   //取最近两周的
            else { if (add_onthewaystock_day > 0) { add_onthewaystock_day = -add_onthewaystock_day; } else { add_onthewaystock_day = -14; } }

            // trade_where is placed in the ON clause of the t_bd_branch_info inner join, so it
            // removes stock rows exactly like a WHERE filter. It stays a bare newline when the
            // Look_Franchise_Stock setting is anything other than "0".
            string trade_where = "\n";
            if (SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")//是否可以看其他加盟 1可以查看
            {
                // Trade types other than "8", "0" and "1" drop branches of trade type '8'. Trade
                // type "8" keeps only the current branch itself; "0" and "1" add no restriction
                // here.
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    trade_where = "\n AND info.trade_type <> '8' \n";//private只能看自己的，非不能看加盟 不收总店管理 因为汇总表 总店也有库存
                }
                if (currentBranchTradeType == "8")
                {
                    trade_where = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);//加盟只能看自己的
                }
            }

            StringBuilder sb = new StringBuilder();
            // The output is one row per item across all visible branches, because branch is not in
            // the GROUP BY. Columns outside the GROUP BY (season, year, new-product date, picture)
            // are wrapped in MIN/MAX. In stock_qty, operator "1001" gets the plain sum. With
            // onlyStore '1', the whole sum appears or 0 depending on storeGraintFlag. With
            // onlyStore '0', each row is masked by branch: for example, current branch "0102" with
            // store right but no other right counts rows whose branch starts with "0102" and
            // treats all others as 0. avg_price is SUM(qty*cost)/SUM(qty), so 10 at 2 plus 5 at 5
            // gives 45/15 = 3, or 0 when the total quantity is 0. nottax_amt removes purchase_tax
            // per row, so 10 units at 1.17 with tax 0.17 gives 10. large_qty divides each row by
            // purchase_spec unless the spec is 1 or not positive: 24 units with spec 12 gives 2.
            // It uses the same permission masking as stock_qty.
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
                    i.price,
                    stock_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + onlyStore + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + storeGraintFlag + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + storeGraintFlag + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + otherGraintFlag + @"' when '1' then s.stock_qty 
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
                        case when '" + operId + @"' <> '1001' then
                        case '" + onlyStore + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + storeGraintFlag + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + storeGraintFlag + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                else   case '" + otherGraintFlag + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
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
            // Both branches end by emitting on_the_way_qty and sum_stock_qty, so the column list
            // stays the same either way and GetSumSqlString can always sum both columns.
            if (add_onthewaystock == "1")
            {
                // sum_stock_qty masks only the stock part by permission; the in-transit part is
                // always added. For example, with no store right, stock 8 and 3 in transit show 3.
                // on_the_way_qty comes from the OTW join appended later, and it is 0 where no OTW
                // row matches.
                sb.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + operId + @"' <> '1001' then
                        case '" + onlyStore + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + storeGraintFlag + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + currentBranch + @"'
                                then  case '" + storeGraintFlag + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + otherGraintFlag + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end");
            }
            else
            {
                // Constant numeric zeros keep the same column names and types when the in-transit
                // feature is off.
                sb.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }
            // The jc subquery turns each row of t_rm_tend_luggage_info into limit_qty minus
            // real_qty and restates it in four ways. The first keeps items that are not in
            // t_bd_item_combsplit. The second keeps component items of combinations with
            // combine_sta '1'. The third converts to the combination item by dividing by item_qty
            // for combine_sta '4'. The fourth spreads a mixed item onto its t_bd_item_element
            // components by multiplying by item_qty. For example, limit 10, real 4 and item_qty 2
            // give 3 in the third part and 12 in the fourth. Results are grouped per branch and
            // item, and only non-zero totals join. The branch tables join on the first four
            // characters of s.branch_no. The inner price join drops stock rows that have no
            // t_pc_branch_price row for that branch.
            sb.Append(@" FROM t_im_branch_stock s with(nolock) 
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
                        " + trade_where + @"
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
            // The WHERE placeholder {0} is appended after the last join in both branches, so the
            // filters always sit before GROUP BY.
            if (add_onthewaystock == "1")
            {
                // In-transit quantity is real_qty minus order_qty, summed per branch and item. For
                // example, 10 sent and 6 received leaves 4. The first part takes approved 'DO'
                // sheets that were under-received within the window. Each is attributed to the
                // first four characters of m.branch_no when an 'MD' '-' sheet refers to it.
                // Otherwise it goes to branch_no if that is four characters long, or else to the
                // first four of d_branch_no. DO sheets are left out when they are vouchered by an
                // 'MD' '-' sheet with non-zero order_status, or when their own voucher is an 'MD'
                // '+' sheet. The second part adds approved 'MD' '-' sheets, attributed to
                // d_branch_no. The window is DATEADD(day, add_onthewaystock_day, GETDATE()), so
                // -14 means the last fourteen days.
                sb.Append(@" LEFT JOIN (
                                    select branchNo,item_no,
                                        sum((isnull(real_qty,0) - ISNULL(order_qty,0))) as on_the_way_qty
                                    from
                                    (
                                    select m.sheet_no,branch_no,d_branch_no,
                                            --case when len(branch_no)=4 then left(branch_no,4) else left(d_branch_no,4) end branchNo,
                                                case when (select count(mm.sheet_no) 
                                                        from t_im_sheet_master mm 
                                                        where mm.voucher_no = m.sheet_no and mm.trans_no = 'MD' and mm.db_no = '-'
                                                        )>0 
                                                then LEFT(m.branch_no,4) 
                                                else
                                                    case when len(branch_no)=4 then left(branch_no,4) else left(d_branch_no,4) end
                                                end as branchNo,
                                            oper_date,work_date,
                                    item_no,order_qty,real_qty,large_qty,
                                    num1,item_barcode
                                    from t_im_sheet_master m 
                                    inner join t_im_sheet_detail d on m.sheet_no = d.sheet_no
                                    where trans_no = 'DO' and approve_flag = '1' 
                                    and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                    and work_date>=DATEADD(day," + add_onthewaystock_day + @",GETDATE())  --取最近两个礼拜
                                    and m.sheet_no not in  
                                    (
                                        select voucher_no from t_im_sheet_master m    --剔除少收情况的MD已经入库情况（产生回调）
                                        inner join t_im_sheet_detail d on m.sheet_no = d.sheet_no
                                        where trans_no = 'MD' and db_no = '-' and order_status <> 0
                                        union all
										select sheet_no from t_im_sheet_master  --过滤掉引用差异单MD(+)的直调出库单（因引用MD(+)单据产生的DO单据，直调入库单，不可以引用刚刚产生的DO单据，因产生差异单已经多收了，无需显示在途库存）
										where voucher_no in 
										(
										select sheet_no
										from t_im_sheet_master m
										where trans_no = 'MD' and db_no = '+'
										)
                                    )

                                    union all

                                    select m.sheet_no,branch_no,d_branch_no,
                                            left(d_branch_no,4) as branchNo,
                                            oper_date,work_date,
                                    item_no,order_qty,real_qty,large_qty,
                                    num1,item_barcode 
                                    from t_im_sheet_master m 
                                    inner join t_im_sheet_detail d on m.sheet_no = d.sheet_no
                                    where trans_no = 'MD' and db_no = '-' and approve_flag = '1'
                                        and order_status <> '0'
                                        and ISNULL(order_qty,0)<ISNULL(real_qty,0)  --少收情况或者未收情况
                                        and work_date>=DATEADD(day," + add_onthewaystock_day + @",GETDATE())  --取最近两个礼拜
                                        )temp
 
                                        group by branchNo,item_no
                                    ) OTW on OTW.branchNo = info.branch_no and OTW.item_no = s.item_no 
          
                    {0} ");
            }
            else
            {
                sb.Append(" {0} ");
            }
            // Only item-level columns are grouped, so all branch rows of one item collapse into a
            // single row.
            sb.Append(@" GROUP BY s.item_no,i.item_name,i.item_subno,i.item_rem,i.item_supcust,
                    i.unit_no,i.item_size,i.item_clsno,i.item_brand,c.item_clsname,b.item_brandname,s1.code_name,s2.code_name,s3.code_name,s4.code_name,
                    s5.code_name,s6.code_name,i.item_subname,i.purchase_spec,i.price");

            result = sb.ToString();

            // Every fragment starts with AND, because the builder is later prefixed with WHERE
            // 1=1.
            StringBuilder where = new StringBuilder();

            // 门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND s.branch_no LIKE @branch_no");
            }

            // 门店类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND ISNULL(info.branch_clsno,'') LIKE @branch_clsno");
            }

            // 商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND ( s.item_no LIKE @item_no or EXISTS(SELECT 1 FROM t_bd_item_element ee WHERE ee.item_no = s.item_no and ee.branch_no = left(s.branch_no,4) and ee.comb_item_no LiKE @item_no)  )");
            }

            // 款号
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_subno LIKE @item_subno");
            }
            // When this setting is "1", class and brand conditions are read as semicolon-separated
            // prefix lists instead of a single LIKE parameter.
            var stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            // 分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    // Each list entry becomes a prefix LIKE, joined with OR. For example, "01;02"
                    // gives i.item_clsno like '01%' or i.item_clsno like '02%'. Single quotes are
                    // doubled because the values are written into the text rather than passed as
                    // parameters.
                    string item_clsno = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] array = item_clsno.Split(';');
                    string where_array = "";
                    if (array != null && array.Length > 0)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (i == 0)
                            {
                                where_array += " i.item_clsno like '" + array[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                where_array += "  or i.item_clsno like '" + array[i].Replace("'", "''") + "%'";
                            }

                        }
                    }
                    where.Append(" AND ( " + where_array + ") ");
                }
                else
                {
                    where.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }

            // 品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With brand_one_level_6bit set to "1" and no multi-select, the brand must equal
                // @item_brand exactly rather than match it with LIKE.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    string item_brand = conditions["item_brand"].ToObject<string>().Trim();
                    string[] array = item_brand.Split(';');
                    string where_array = "";
                    if (array != null && array.Length > 0)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (i == 0)
                            {
                                where_array += " i.item_brand like '" + array[i].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                where_array += "  or i.item_brand like '" + array[i].Replace("'", "''") + "%'";
                            }

                        }
                    }
                    where.Append(" AND ( " + where_array + ") ");
                }
                else if (brand_one_level_6bit == "1")
                {
                    where.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    where.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            // 供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            // 款式信息
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_rem LIKE @item_rem");
            }

            // 商品名称
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_name LIKE @item_name");
            }

            // 供应商款号
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.item_supcust LIKE @item_supcust");
            }



            // 库存下限
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                // The bound applies only when the value converts to a non-null decimal. It tests
                // each branch stock row before grouping, not the summed item total.
                var stockLess = conditions["stock_less"].ToObject<decimal?>();
                if (stockLess != null)
                {
                    where.Append(" AND s.stock_qty < @stock_less");
                }
            }

            // 库存上限
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                // Like the lower bound, this compares each individual s.stock_qty row against
                // @stock_more before rows are grouped.
                var stockMore = conditions["stock_more"].ToObject<decimal?>();
                if (stockMore != null)
                {
                    where.Append(" AND s.stock_qty > @stock_more");
                }
            }

            // When only_validStock is true, zero-stock branch rows are removed before summing. An
            // absent key or false adds nothing.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                where.Append(" AND s.stock_qty <> 0");
            }
            // 过滤停售商品
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                where.Append(" AND p.sale_flag <> 2");
            }
            // 年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.year_no like @year_no ");
            }
            // 季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND i.season_no=@season_id");
            }
            // Style 23 formats the new-product date as yyyy-mm-dd text, so @online_year is matched
            // with LIKE against that string.
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                where.Append(" AND CONVERT(VARCHAR(15), i.newprod_tiem, 23) like @online_year ");
            }

            bool isSuperGrant = _grantSrv.SuperGrant_flag(currentOperId);
            bool isLOOK_OTHER_STOCK = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";

            // Operator "1001" and operators with the super grant skip the branch restriction
            // entirely. Everyone else falls into the first matching case of the chain below.
            if (currentOperId != "1001" && !isSuperGrant)
            {
                // grantBranch is pasted into IN(...), so it must already be a comma-separated list
                // of quoted branch numbers. Only the area-login case without Look_Other_Stock uses
                // it.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // Area-login users are limited to branches whose branch_header is '0000' and whose
                // trade_type is not '1'. They are further limited to their granted branches unless
                // Look_Other_Stock is "1".
                if (isAreaLogin)
                {
                    if (!isLOOK_OTHER_STOCK)
                    {
                        where.Append(" AND info.branch_no IN(" + grantBranch + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    else
                    {
                        where.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    where.Append(@"  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    where.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                }
                else if (isLOOK_OTHER_STOCK)
                {
                    where.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                }
                else
                {
                    where.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                }

            }


            // This data filter is separate from the branch restriction above and applies to every
            // operator, including "1001", whenever the price-data authorization switch is on.
            bool usePriceDataAuth = UsePriceDataAuthorization();
            DataRightType dataRightType;
            string grantData;
            // CheckDataGrant reports through its out parameters whether the grant covers brands or
            // product classes. grantData is pasted into IN(...) as a ready-made list.
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out grantData);
            if (usePriceDataAuth)
            {
                // With the switch on and no grant, the query adds AND 1=2, so the report returns
                // no rows at all.
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // A brand grant matches the whole brand code when brand_one_level_6bit is
                        // "1". Otherwise it matches the brand's first two or first one characters
                        // against the granted list. Because b is a left join, stock rows whose
                        // item has no brand row fail either test.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            where.AppendFormat(" AND (b.item_brand IN({0})) ", grantData);
                        }
                        else
                        {
                            where.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantData);
                        }

                    }
                    else if (dataRightType == DataRightType.Product)
                    {
                        where.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantData);
                    }
                }
                else
                {
                    where.Append(" AND 1=2");
                }
            }

            // A non-empty builder gets the WHERE 1=1 AND i.item_stock = '1' prefix. An empty
            // builder gives an empty string, and the placeholder is then filled with nothing.
            var where_sql = where.Length > 0 ? string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", where.ToString()) : "";


            // This fills the {0} placeholder that both join branches left before GROUP BY.
            var execSql = string.Format(result, where_sql);

            return execSql;
        }

        // 此报表中重写的父方法，取得求合字段
        protected override string GetSumSqlString()
        {
            // These are the total-row aggregates over the report's output column names, so each
            // alias must match a column produced by GetSqlString. avg_price and stpos_avg_price
            // are left out of the list.
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt)  AS nottax_amt ,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

    }
}
