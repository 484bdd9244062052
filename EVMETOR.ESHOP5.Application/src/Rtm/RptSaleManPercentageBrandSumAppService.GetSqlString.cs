/*
 * Builds the T-SQL text for a report per branch, salesperson and brand that sets summed daily
 * salesperson sales beside summed commission deductions. A sales setting picks one of two query
 * templates, one with profit figures and one without. Request conditions, branch grants and
 * data-right grants become three WHERE fragments that string.Format places into the template. The
 * first filters the daily sales rows, the second filters the deduction flow rows, and the third
 * filters the joined result by branch. The text uses named parameters such as @beginDate, whose
 * values must be bound when it runs.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	public partial class RptSaleManPercentageBrandSumAppService : BaseReportAppService<RptSaleManPercentageBrandSumDTO>
	{
		/// <summary>
		/// Creates the sales-setting service that GetSqlString reads on each call to choose between
		/// the profit and non-profit templates.
		/// </summary>
		public RptSaleManPercentageBrandSumAppService()
			: base()
		{
			this._saleSet = new SaleSettingService();
		}

		/// <summary>
		/// Returns SQL text, not results. Each placeholder {0}, {1} and {2} in the chosen template
		/// receives either an empty string or a fragment starting with " WHERE 1=1". The templates
		/// must therefore hold no other braces, which string.Format would read as placeholders.
		/// currentBranchTradeType is not used here.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// Both templates share the deduction side b. A flow row with an empty or null sale_id
			// adds its profit_amt (null as 0) into deduct_amt and contributes 0 to break_amt;
			// otherwise profit_amt goes to break_amt. So deduct 3 with profit 2 gives 5 and 0
			// without a sale_id, or 3 and 2 with one. b is left-joined on branch, salesperson and
			// brand, so missing deductions show as 0. rate is deduct_amt / sale_money, for example
			// 50 / 1000 = 0.05, or 0 when sales are 0.
			string baseSql;
			// The setting is read on every call; any value other than 1 selects the template
			// without profit columns.
			if (_saleSet.RptSalemanProfit() == 1)//1 打开
			{
				// In y, sale_qty is sold minus returned and cost_qty adds the sent quantity back,
				// so pos_qty 10, pos_ret_qty 2 and pos_send_qty 1 give 8 and 9. cp comes from the
				// t_da_jxc_daysum row matching item, date and the first four branch characters,
				// else the row's own cost_price, else 0. With cp 5 and sale_money 100, profit_amt
				// is 100 - 45 = 55 and profit_rate 0.55; a zero sales total gives profit_rate 0.
				baseSql =
					@"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_brand,   
                                a.item_brandname, 
                                a.sale_qty ,
                                a.send_qty ,
                                a.return_qty,
                                deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                                a.sale_money ,
                                a.profit_amt,
                                a.profit_rate,
                                dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                                ISNULL(b.break_amt, 0) AS break_amt,
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    ( 
                                   SELECT    branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name ,
			                        item_brand,   
                   			        item_brandname,
                                    sale_qty = sum(sale_qty),
                                    send_qty = sum(send_qty),
                                    return_qty = sum(return_qty),
                                    sale_money = sum(sale_money),
                                    profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                    case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
          
                                      FROM
                                      (
				                              select f.branch_no ,
						                            f.branch_name ,
						                            saleman.sale_id ,
						                            saleman.sale_name ,
						                            s.oper_date, 
						                            t_bd_item_info.item_brand,   
                   			                        t_bd_item_brand.item_brandname,
                                                    t_bd_item_info.item_clsno,
                                                    t_bd_item_info.item_no,
						                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                    send_qty = s.pos_send_qty ,
                                                    return_qty = s.pos_ret_qty,
						                            sale_money = s.pos_amt - s.pos_ret_amt,
						                            cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
						                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                              FROM     t_da_saleman_daysum s
				                                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
				                                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
				                                        LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no                    
				                                        LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand = t_bd_item_info.item_brand
							                            left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                               and left(s.branch_no,4) =  m.branch_no
								                               and s.oper_date = m.oper_date    
          
                                      )y
                                      {0}  -- WHERE 1=1  --AND y.oper_date >= '20160801'  AND y.oper_date <= '20160831' 
                                      GROUP BY  branch_no ,
                                                branch_name ,
                                                sale_id ,
                                                sale_name,
                                                item_brand,   
			                                    item_brandname
                     ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  t_bd_item_info.item_brand,   
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man, t_bd_item_info.item_brand
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no AND a.item_brand = b.item_brand
{2}
";
			}
			else
			{
				// Same query without the t_da_jxc_daysum join and the cost_qty, cp, profit_amt and
				// profit_rate columns, so this result set has no profit_amt or profit_rate.
				baseSql =
				 @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_brand,   
                                a.item_brandname, 
                                a.sale_qty ,
                                a.send_qty ,
                                a.return_qty,
                                deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                                a.sale_money ,
                                --a.profit_amt,
                                --a.profit_rate,
                                dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                                ISNULL(b.break_amt, 0) AS break_amt,
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    ( 
                                   SELECT    branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name ,
			                        item_brand,   
                   			        item_brandname,
                                    sale_qty = sum(sale_qty),
                                    send_qty = sum(send_qty),
                                    return_qty = sum(return_qty),
                                    sale_money = sum(sale_money)
                                    --profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                    --case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
          
                                      FROM
                                      (
				                              select f.branch_no ,
						                            f.branch_name ,
						                            saleman.sale_id ,
						                            saleman.sale_name ,
						                            s.oper_date, 
						                            t_bd_item_info.item_brand,   
                   			                        t_bd_item_brand.item_brandname,
                                                    t_bd_item_info.item_clsno,
                                                    t_bd_item_info.item_no,
						                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                    send_qty = s.pos_send_qty ,
                                                    return_qty = s.pos_ret_qty,
						                            sale_money = s.pos_amt - s.pos_ret_amt
						                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
						                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                              FROM     t_da_saleman_daysum s
				                                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
				                                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
				                                        LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no                    
				                                        LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand = t_bd_item_info.item_brand
							                            --left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                               --and left(s.branch_no,4) =  m.branch_no
								                               --and s.oper_date = m.oper_date    
          
                                      )y
                                      {0}  -- WHERE 1=1  --AND y.oper_date >= '20160801'  AND y.oper_date <= '20160831' 
                                      GROUP BY  branch_no ,
                                                branch_name ,
                                                sale_id ,
                                                sale_name,
                                                item_brand,   
			                                    item_brandname
                     ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  t_bd_item_info.item_brand,   
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man, t_bd_item_info.item_brand
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no AND a.item_brand = b.item_brand
{2}
";


			}


			// appendWhere fills {0} and filters rows of y before grouping. appendWhere2 fills {1}
			// and filters deduction flow rows before grouping. sbAppendWhere3 fills {2} and
			// filters the final joined rows on a.branch_no.
			StringBuilder appendWhere = new StringBuilder();
			StringBuilder appendWhere2 = new StringBuilder();
			StringBuilder sbAppendWhere3 = new StringBuilder();

			// Each request filter goes into both the sales and deduction fragments, so both sides
			// of the join cover the same dates, branches, salespeople and items. A key that is
			// absent or holds only whitespace adds nothing.
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND y.oper_date >= @beginDate ");
				appendWhere2.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND y.oper_date <= @endDate ");
				appendWhere2.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				// LIKE lets a bound value containing wildcards match several codes; without
				// wildcards it acts as equality.
				appendWhere.Append(" AND y.branch_no LIKE @branch_no");
				appendWhere2.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND y.sale_id LIKE @sale_man");
				appendWhere2.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
			}
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				// The sales side can filter on y.item_clsno and y.item_no because y exposes them
				// even though a does not group by them. The deduction side reads the same fields
				// through its join to t_bd_item_info.
				appendWhere.Append(" AND y.item_clsno LIKE @item_clsno");
				appendWhere2.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
			}
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND y.item_brand LIKE @item_brand");
				appendWhere2.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
			}
			if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND y.item_no LIKE @item_no");
				appendWhere2.Append(" AND t_bd_item_info.item_no LIKE @item_no");
			}
			// grantStr is pasted into the SQL text as is, so it must already be in SQL literal
			// form; for operator "1001" it is fetched but not used.
			string grantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
			// Operator "1001" gets no branch restriction. For every other operator, an empty
			// grantStr adds " AND 1=2", which returns no rows.
			if (currentOperId != "1001")
			{
				if (currentBranchNo != "0000")
				{
					if (!string.IsNullOrEmpty(grantStr))
					{
						// When IsBranchHeader is true, allowed branches are those whose
						// branch_header equals grantStr, plus the grantStr branch itself if its
						// trade_type is '1'. Otherwise only rows whose first four branch
						// characters equal grantStr pass.
						if (IsBranchHeader(currentBranchNo))
						{
							sbAppendWhere3.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantStr + " or (trade_type = '1' and branch_no =" + grantStr + ") )");
						}
						else
						{
							sbAppendWhere3.Append(" AND left(a.branch_no,4)=" + grantStr);
						}
					}
					else
					{
						sbAppendWhere3.Append(" AND 1=2");
					}
				}
				else if (currentBranchNo == "0000" && isAreaLogin != false)
				{
					if (!string.IsNullOrEmpty(grantStr))
					{
						sbAppendWhere3.Append(" AND left(a.branch_no,4) IN(" + grantStr + ")");
						sbAppendWhere3.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
					}
					else
					{
						sbAppendWhere3.Append(" AND 1=2");
					}
				}
				else if (currentBranchNo == "0000")
				{
					if (!string.IsNullOrEmpty(grantStr))
					{
						sbAppendWhere3.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
					}
					else
					{
						sbAppendWhere3.Append(" AND 1=2");
					}
				}
			}

			DataRightType grantData;
			string grantRes;
			// Data rights apply only when UsePriceDataAuthorization returns true; grant types
			// other than Brand and BranchRight add no filter. A failed CheckDataGrant puts " AND
			// 1=2" only in the sales fragment. That is enough, because b is left-joined onto a, so
			// no rows in a means no output.
			if (UsePriceDataAuthorization())
			{
				if (CheckDataGrant(currentOperId, out grantData, out grantRes))
				{
					if (grantData == DataRightType.Brand)
					{
						// grantRes is placed inside IN(...), so it must be a comma-separated list
						// of SQL literals. With brand_one_level_6bit "1" the whole brand code must
						// match. Otherwise, for example, brand "A123" passes when "A1" or "A" is
						// in the list; the setting defaults to "0".
						string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

						if (brand_one_level_6bit == "1")
						{
							appendWhere.AppendFormat(" AND (y.item_brand IN({0})) ", grantRes);
							appendWhere2.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantRes);
						}
						else
						{
							appendWhere.AppendFormat(" AND (left(y.item_brand,2) IN({0}) OR  left(y.item_brand,1) IN({0})) ", grantRes);
							appendWhere2.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantRes);
						}
					}
					else if (grantData == DataRightType.BranchRight)
					{
						// BranchRight filters by item class: the first two characters or the first
						// character of item_clsno must be in grantRes.
						appendWhere.AppendFormat(" AND (left(y.item_clsno,2) IN({0}) OR left(y.item_clsno,1) IN({0})) ", grantRes);
						appendWhere2.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantRes);
					}
				}
				else
				{
					appendWhere.Append(" AND 1=2");
				}
			}




			// The " WHERE 1=1" prefix lets every collected clause start with AND. An empty builder
			// leaves its placeholder blank, so that part of the query is unfiltered.
			string finalWhere = appendWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", appendWhere.ToString()) : "";
			string finalWhere2 = appendWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", appendWhere2.ToString()) : "";

			string finalWhere3 = sbAppendWhere3.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbAppendWhere3.ToString()) : "";

			string finalSql = string.Format(baseSql, finalWhere, finalWhere2, finalWhere3);

			return finalSql;
		}

	}
}
