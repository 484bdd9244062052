/*
 * Builds the SQL text for a stock report with one row per item, summing branch stock rows from
 * t_im_branch_stock joined to item, class, brand, season and six base-code lookups. The operator's
 * stock rights and several system settings are read first and spliced into the select list as
 * quoted literals. That template keeps a {0} slot, which is later filled with a WHERE clause built
 * from the request conditions, the operator's branch scope and any price-data grant. The finished
 * query is wrapped as a derived table aliased yy, and big_item_clsno is the default sort column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryWSGroupAppService : BaseGroupReportAppService<RptStockQueryItemDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string querySql = "";

            // These flags are strings holding "1" or "0" because they are embedded as quoted
            // literals in SQL CASE expressions. Each CASE compares a constant, so the result is
            // the same for every row of one call.
            string hasStockRight = "0";
            string grantStockRight = "0";
            string isArea = "0";
            string queryBranchNo = currentBranchNo;
            string queryiOperId = currentOperId;

            isArea = isAreaLogin ? "1" : "0";

            //校验是否对查看库存数量的权限
            OperGrantService grantsrv = new OperGrantService();
            // HasStockRight controls quantities at the login branch, or at every branch for an
            // area login. HasOtherStockRight controls quantities at other branches when the login
            // is not an area login.
            bool hasStockQtyRight = grantsrv.HasStockRight(queryiOperId);
            bool hasOtheStockRight = grantsrv.HasOtherStockRight(queryiOperId);

            if (hasStockQtyRight)
                hasStockRight = "1";
            //校验是否对【其他分店库存】查看 的权限:Look_Other_Stock
            if (hasOtheStockRight)
                grantStockRight = "1";

            //add_onthewaystock
            string isAddOtwStock = base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock", "0");
            // The in-transit window is read from add_onthewaystock_day (default 14) and negated
            // for DATEADD. Example: "7" becomes -7, so only sheets with work_date in the last 7
            // days count. A value that is not numeric, or is zero or negative, falls back to -14.
            if (!(int.TryParse(base.SysSettingSrv.GetSystemValByVarId("add_onthewaystock_day", "14"), out int days) && days > 0))
                days = -14;
            else
                days = -days;

            // This text is appended right after the INNER JOIN on t_bd_branch_info, so it extends
            // that join's ON condition rather than the WHERE clause. It only changes when
            // Look_Franchise_Stock is "0". Trade types other than 8, 0 and 1 then lose all
            // branches of trade type '8'. Trade type 8 is limited to its own branch. Types 0 and 1
            // keep the bare newline and get no limit.
            string branchTradnCondition = "\n";
            //不允许查看加盟店 库存记录
            if (base.SysSettingSrv.GetSystemValByVarId("Look_Franchise_Stock", "0") == "0")
            {
                //非加盟店管理员
                if (currentBranchTradeType != "8" && currentBranchTradeType != "0" && currentBranchTradeType != "1")
                {
                    branchTradnCondition = "\n AND info.trade_type <> '8' \n";
                }
                //加盟店管理员查看自己的库存
                if (currentBranchTradeType == "8")
                {
                    // currentBranchNo is inserted as a literal, not as a parameter.
                    branchTradnCondition = string.Format("\n AND info.trade_type = '8' AND info.branch_no='{0}' \n", currentBranchNo);
                }
            }

            // The query is built in pieces: the select list, then in-transit columns or zero
            // placeholders, then FROM and joins, then an optional in-transit join, the {0} WHERE
            // slot and GROUP BY. The select list ends with a trailing comma, so one of the two
            // in-transit appends must always follow it.
            StringBuilder strSql = new StringBuilder();
            // stock_qty and large_qty are masked the same way. For an operator other than '1001'
            // on an area login, stock is summed only if hasStockRight is "1"; otherwise 0. On a
            // branch login, rows whose first four branch_no characters equal the login branch
            // follow hasStockRight, and all other rows follow grantStockRight. Example: login
            // branch "0102" with stock row "010201" counts as own. large_qty divides by
            // purchase_spec unless the spec is 1 or not positive: qty 24 with spec 12 gives
            // 2.0000. nottax_amt divides qty*avg_cost by 1+purchase_tax, with a null tax read as
            // 0: qty 10 at cost 5 and tax 0.13 gives 50/1.13 ≈ 44.25.
            strSql.Append(@"                                     
                    SELECT                        
                    item_no = s.item_no, 
                    item_name = i.item_name,
                    item_subno = i.item_subno,
                    item_rem = i.item_rem,
                    season_name=min(sn.season_name),year_no=min(i.year_no),
                    item_supcust = i.item_supcust,
                    unit_no = i.unit_no,
                    item_size = i.item_size,
                    item_clsno = i.item_clsno, 
                    big_item_clsno=(SELECT top 1 item_clsname FROM t_bd_item_cls WHERE item_clsno=left(i.item_clsno,2)),
                    item_brand = i.item_brand, item_picture=max(i.item_picture),
                    item_clsname = c.item_clsname, 
                    item_brandname = b.item_brandname,
                    purchase_spec = i.purchase_spec, 
                    stock_qty = 
                    case when '" + queryiOperId + @"' <> '1001' then
                        case '" + isArea + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + hasStockRight + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + queryBranchNo + @"'
                                then  case '" + hasStockRight + @"'  when '1' then s.stock_qty 
                                                when '0' then 0 end 
                                else   case '" + grantStockRight + @"' when '1' then s.stock_qty 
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
                        case when '" + queryiOperId + @"' <> '1001' then
                        case '" + isArea + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        sum(case '" + hasStockRight + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
                                                when '0' then 0 end )
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + queryBranchNo + @"'
                                then  case '" + hasStockRight + @"'  when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END)
                                                when '0' then 0 end 
                                else   case '" + grantStockRight + @"' when '1' then (CASE WHEN i.purchase_spec = 1 or i.purchase_spec <= 0 THEN s.stock_qty ELSE CONVERT(NUMERIC(16,4),s.stock_qty / i.purchase_spec) END) 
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
                    item_subname=i.item_subname,");


            // With add_onthewaystock set to "1", the columns come from the OTW join appended
            // later, and sum_stock_qty adds stock to in-transit quantity. When the stock right is
            // missing, only the in-transit part is shown, not 0. In the area branch the CASE sits
            // outside SUM, while in the branch-login case it is decided per row.
            if (isAddOtwStock == "1")
            {
                strSql.Append(@"on_the_way_qty = sum(isnull(on_the_way_qty,0)),     --在途库存
                    --合计库存
                    sum_stock_qty = 
                    case when '" + queryiOperId + @"' <> '1001' then
                        case '" + isArea + @"'
                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                        then
                        --库存数量(1001和操作员)             
                        case '" + hasStockRight + @"'  when '1' then sum(s.stock_qty + isnull(on_the_way_qty,0))
                                                when '0' then sum(isnull(on_the_way_qty,0)) end 
                        
                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                        then   
                        --库存数量(1001和操作员) (其它用户 自营店)   
                                sum(
                                case when left(s.branch_no,4) = '" + queryBranchNo + @"'
                                then  case '" + hasStockRight + @"'  when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                else   case '" + grantStockRight + @"' when '1' then s.stock_qty + isnull(on_the_way_qty,0)
                                                when '0' then isnull(on_the_way_qty,0) end 
                                end
                                )
                        end
                    else sum(s.stock_qty + isnull(on_the_way_qty,0))
                    end");
            }
            else
            {
                // Constant zero columns keep the same column set whether or not in-transit stock
                // is enabled.
                strSql.Append(" on_the_way_qty =CONVERT(NUMERIC(16,4),0),sum_stock_qty =CONVERT(NUMERIC(16,4),0) ");
            }

            // The jc subquery totals limit_qty minus real_qty from t_rm_tend_luggage_info in four
            // ways. Items with no combsplit row count as-is. Components of items with combine_sta
            // '1' count as-is. For combine_sta '4' the quantity rolls up to the combination item,
            // divided by item_qty (1 if item_qty is not positive). Mixed items expand to element
            // items multiplied by item_qty, matched on the four-character branch. Example: limit
            // 10, real 4, item_qty 2 gives 6, 3 or 12. Totals of zero are left out by the join, so
            // jcstock_qty falls back to 0.
            strSql.Append(@" FROM t_im_branch_stock s with(nolock) 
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
								group by branch_no, item_no
						) jc ON s.item_no = jc.item_no AND s.branch_no = jc.branch_no AND jc.jcstock_qty <> 0

                    INNER JOIN t_bd_item_info i ON s.item_no = i.item_no
					INNER JOIN t_bd_branch_info info ON info.branch_no=left(s.branch_no,4)    
                        " + branchTradnCondition + @"
                    LEFT JOIN t_bd_item_cls c ON  c.item_clsno = i.item_clsno 
                    LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
                    LEFT JOIN t_bd_season_code sn ON sn.season_id=i.season_no	
                    LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=i.pro_code1
                    LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=i.pro_code2
                    LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=i.pro_code3
                    LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=i.pro_code4
                    LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=i.pro_code5
                    LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=i.pro_code6 ");

            // OTW totals real_qty minus order_qty per branch and item, only where order_qty is
            // below real_qty and the sheet falls within the day window. Approved DO sheets are
            // credited to LEFT(branch_no,4) when an MD '-' sheet cites them as voucher; otherwise
            // to branch_no if it is four characters, else to the d_branch_no prefix. DO sheets
            // cited by an MD '-' with nonzero order_status are excluded, and so are sheets whose
            // voucher is an MD '+' sheet. Approved MD '-' sheets are credited to d_branch_no. The
            // join is on info.branch_no, the four-character branch.
            if (isAddOtwStock == "1")
            {
                strSql.Append(@" LEFT JOIN (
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
                                    and work_date>=DATEADD(day," + days + @",GETDATE())  --取最近两个礼拜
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
                                        and work_date>=DATEADD(day," + days + @",GETDATE())  --取最近两个礼拜
                                        )temp
 
                                        group by branchNo,item_no
                                    ) OTW on OTW.branchNo = info.branch_no and OTW.item_no = s.item_no 
          
                    {0} ");

            }
            else
            {
                // Without in-transit stock only the WHERE slot is appended, so the slot sits after
                // the last join in both cases.
                strSql.Append(" {0} ");
            }

            // Columns not listed here, such as season_name, year_no and item_picture, are wrapped
            // in MIN or MAX in the select list so they stay valid under this grouping.
            strSql.Append(@" GROUP BY s.item_no,i.item_name,i.item_subno,i.item_rem,i.item_supcust,
                    i.unit_no,i.item_size,i.item_clsno,i.item_brand,c.item_clsname,b.item_brandname,s1.code_name,s2.code_name,s3.code_name,s4.code_name,
                    s5.code_name,s6.code_name,i.item_subname,i.purchase_spec");

            // querySql still contains the {0} placeholder at this point.
            querySql = strSql.ToString();

            //构建wheresql
            StringBuilder wherestr = new StringBuilder();
            // Each filter is added only when its key is present and its trimmed value is not
            // empty. An item_no pattern also matches stock items that are elements, in the same
            // four-character branch, of a combination item whose number matches.
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                wherestr.Append(" AND ( s.item_no LIKE @item_no or EXISTS(SELECT 1 FROM t_bd_item_element ee WHERE ee.item_no = s.item_no and ee.branch_no = left(s.branch_no,4) and ee.comb_item_no LiKE @item_no)  )");
            }

            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                wherestr.Append(" AND i.item_subno LIKE @item_subno");
            }

            // When stock_quey_many_sel is "1", class and brand filters accept semicolon-separated
            // lists, each entry becoming a prefix LIKE joined by OR, with single quotes doubled.
            // Example: "01;0203" gives ( i.item_clsno like '01%' or i.item_clsno like '0203%'). An
            // empty entry, such as one after a trailing ";", becomes like '%' and matches every
            // class.
            string stock_qury_many_sel = base._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_qury_many_sel == "1")
                {
                    string condition_item_clsno = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] condition_item_clsno_list = condition_item_clsno.Split(';');
                    string condition_item_clsno_class = "";
                    if (condition_item_clsno_list != null && condition_item_clsno_list.Length > 0)
                    {
                        for (int j = 0; j < condition_item_clsno_list.Length; j++)
                        {
                            if (j == 0)
                            {
                                condition_item_clsno_class += " i.item_clsno like '" + condition_item_clsno_list[j].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                condition_item_clsno_class += "  or i.item_clsno like '" + condition_item_clsno_list[j].Replace("'", "''") + "%'";
                            }

                        }
                    }

                    wherestr.Append(" AND ( " + condition_item_clsno_class + ") ");
                }
                else
                {
                    wherestr.Append(" AND i.item_clsno LIKE @item_clsno");
                }
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand matching has three modes. Multi-select uses prefix lists as for class.
                // Otherwise brand_one_level_6bit "1" needs an exact match, and any other value
                // uses LIKE with the supplied pattern.
                string has_brand_one_level_6bit = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"); 
                if (stock_qury_many_sel == "1")
                {
                    string condition_item_brand = conditions["item_brand"].ToObject<string>().Trim();

                    string[] condition_item_brand_list = condition_item_brand.Split(';');
                    string condition_item_brand_brand = "";
                    if (condition_item_brand_list != null && condition_item_brand_list.Length > 0)
                    {
                        for (int j = 0; j < condition_item_brand_list.Length; j++)
                        {
                            if (j == 0)
                            {
                                condition_item_brand_brand += " i.item_brand like '" + condition_item_brand_list[j].Replace("'", "''") + "%'";
                            }
                            else
                            {
                                condition_item_brand_brand += "  or i.item_brand like '" + condition_item_brand_list[j].Replace("'", "''") + "%'";
                            }

                        }
                    }

                    wherestr.Append(" AND ( " + condition_item_brand_brand + ") ");
                }
                else if(has_brand_one_level_6bit == "1")
                {
                    wherestr.Append(" AND i.item_brand = @item_brand");
                }
                else
                {
                    wherestr.Append(" AND i.item_brand LIKE @item_brand");
                }
            }

            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {

                // supcust_no filters on main_supcust, while item_supcust is a separate filter
                // below.
                wherestr.Append(" AND i.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_rem") && !String.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                wherestr.Append(" AND i.item_rem LIKE @item_rem");
            }

            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                wherestr.Append(" AND i.item_name LIKE @item_name");
            }

            if (conditions.ContainsKey("item_supcust") && !String.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {

                wherestr.Append(" AND i.item_supcust LIKE @item_supcust");
            }


            // These bounds test each branch stock row before grouping, not the item total.
            // Example: branch rows of 3 and 8 with stock_less 5 keep only the 3, so the item shows
            // 3. A value that parses to null adds no filter.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less.HasValue)
                {
                    wherestr.Append(" AND s.stock_qty < @stock_less");
                }
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more.HasValue)
                {
                    wherestr.Append(" AND s.stock_qty > @stock_more");
                }
            }
            // A missing key adds no filter. only_validStock true drops zero-quantity rows, and
            // obsolete_item false drops items with sale_flag 2.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                wherestr.Append(" AND s.stock_qty <> 0");
            }

            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())
            {
                wherestr.Append(" AND i.sale_flag <> 2");
            }

            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                wherestr.Append(" AND i.year_no like @year_no ");
            }
            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                wherestr.Append(" AND i.season_no=@season_id");
            }

            // Branch scope applies to every operator except '1001'. An area login without
            // Look_Other_Stock is limited to the GetGrantBranch list, spliced into IN. With
            // Look_Other_Stock it sees every branch whose header is '0000' and trade type is not
            // '1'. Login branch "0000" gets the same scope.
            bool isLookOtherStock = (base.SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1");
            //1001和区域经理用户处理
            if (currentOperId != "1001")
            {
                var inBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (isAreaLogin)
                {
                    if (!isLookOtherStock)
                    {
                        wherestr.Append(" AND info.branch_no IN(" + inBranch + ") and info.branch_header='0000' and info.trade_type!='1' ");
                    }
                    //区域分店管理员
                    else
                    {
                        wherestr.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    wherestr.Append("  and info.branch_header='0000' and info.trade_type!='1'  ");
                }
                else if (this.IsBranchHeader(currentBranchNo))
                {
                    wherestr.Append(" and info.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')) ");
                }
                else
                {
                    //允许查看其他分店库存（或当前分店或当前分店的下级分店）
                    if (isLookOtherStock)
                    {
                        wherestr.Append(" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "') and info.branch_no!='0000' and info.trade_type!='1' ) or (info.trade_type!='1' and info.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + currentBranchNo + "')))");
                    }
                    else
                    {
                        wherestr.Append(" and info.branch_no = '" + currentBranchNo + "' ");
                    }
                }
            }

            // When price-data authorization is on, an operator with no grant gets AND 1=2, which
            // means an empty report. A brand grant matches the exact brand under the 6-bit brand
            // setting, otherwise its first two or first one characters. A category grant matches
            // the first two or one characters of the class. Any other right type adds nothing.
            // grantObject is inserted verbatim into IN(...). The tests use the LEFT-joined b and c
            // columns, so items with no brand or class row drop out.
            bool isPriceDataAuthorization = UsePriceDataAuthorization();
            DataRightType rightType = default(DataRightType);
            string grantObject = null;
            bool hasDataGrant = CheckDataGrant(currentOperId, out rightType, out grantObject);

            if (isPriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        string has_brand_one_level_6bit = base._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (has_brand_one_level_6bit == "1")
                        {
                            wherestr.AppendFormat(@" AND (b.item_brand IN({0})) ", grantObject);
                        }
                        else
                        {
                            wherestr.AppendFormat(@" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantObject);
                        }
                    }
                    if (rightType == DataRightType.Category)
                    {
                        wherestr.AppendFormat(@" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantObject);
                    }
                }
                else
                {
                    wherestr.Append(" AND 1=2");
                }
            }

            // Only items flagged item_stock '1' appear. Every appended filter starts with AND, so
            // it chains after 1=1.
            string where1 = string.Format(" WHERE 1=1 AND i.item_stock = '1' {0}", wherestr.ToString());

            // The outer SELECT over derived table yy exposes the output column names, including
            // big_item_clsno.
            string sql = "select * from (" + string.Format(querySql, new object[] { where1 }) + " ) yy";

            return sql;
        }

        /// <summary>
        /// Returns no explicit order fields.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderList = new List<string>()
            {

            };
            return orderList;
        }

        /// <summary>
        /// Returns true when at least one t_bd_supcust_info row matches both the number and the
        /// flag, using parameters rather than concatenation. A new repository is created on each
        /// call.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository SisDBEntites = new EvmetorRepository();
            string sql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";

            List<t_bd_supcust_info> list = SisDBEntites.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (list.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// big_item_clsno is the name of the class whose number is the first two characters of
        /// item_clsno, so rows sort alphabetically by that name. It is null when no such class
        /// exists.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "big_item_clsno";
        }
    }
}
