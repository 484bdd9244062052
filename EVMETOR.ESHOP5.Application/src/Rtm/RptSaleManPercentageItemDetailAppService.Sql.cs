/*
 * Builds the SQL text for a report with one row per branch, salesperson and item, pairing summed
 * daily sales with summed deduction amounts. GetSqlString chooses one of two templates based on a
 * sales setting; the first also computes profit from cost prices. It then fills three
 * placeholders: {0} filters the sales rows before grouping, {1} filters the deduction flow rows,
 * and {2} filters the joined result by branch rights. Request values are referenced as named
 * parameters such as @beginDate, which the caller must bind, while authorization codes and granted
 * branches are pasted into the text. GetDefaultSort orders rows by branch number.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Text;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleManPercentageItemDetailAppService : BaseReportAppService<RptSaleManPercentageItemDetailDTO>
    {
        /// <summary>
        /// RptSaleManPercentageItemDetailAppService
        /// </summary>
        public RptSaleManPercentageItemDetailAppService() : base()
        {
            // GetSqlString reads _saleSet to choose its template, so it must be assigned before
            // the first query is built.
            _saleSet = new SaleSettingService();

        }

        /// <summary>
        /// 获取SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string executeSql;
            // Only the value 1 selects the template with profit_amt and profit_rate. Any other
            // value uses the second template, where those columns are commented out and not
            // selected.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Subquery y turns each daily row into net figures. sale_qty is pos_qty minus
                // pos_ret_qty, and cost_qty adds the gift quantity on top. cp takes the jxc daysum
                // cost price matched on item, date and the first four characters of the branch,
                // falling back to the row's own cost price or 0. Subquery a groups y by branch,
                // salesperson and item. If sales sum to 100 and cost_qty*cp sums to 60, profit_amt
                // is 40 and profit_rate is 0.4. With zero sales, profit_rate is 0.
                executeSql = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_no,   
                                a.item_name,        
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
                                     SELECT  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_no,   
			                                item_name,  
			                                sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money),
                                            profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                           
                                  from 
                                  (
                                      SELECT    f.branch_no ,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_name,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty = s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt,
                                            cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
					  FROM      t_da_saleman_daysum s
								INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
								LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
								LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
								left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
											and left(s.branch_no,4) =  m.branch_no
											and s.oper_date = m.oper_date    
                                  )y
                                                                 
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_no,   
				                            item_name

                                ) a
LEFT JOIN (
SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  t_da_saleman_deduct_flow.item_no,
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man, t_da_saleman_deduct_flow.item_no
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no AND a.item_no = b.item_no
{2}
";
            }
            else
            {
                // Keeps the same shape as the first template but drops the cost join, so it
                // neither computes profit nor reads the jxc daysum table. The placeholders {0},
                // {1} and {2} sit in the same places, so one string.Format call at the end serves
                // both templates.
                executeSql = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_no,   
                                a.item_name,        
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
                                     SELECT  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_no,   
			                                item_name,  
			                                sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money)
                                            --profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            --case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                           
                                  from 
                                  (
                                      SELECT    f.branch_no ,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_name,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty = s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt
                                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
					  FROM      t_da_saleman_daysum s
								INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
								LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
								LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
								--left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
											--and left(s.branch_no,4) =  m.branch_no
											--and s.oper_date = m.oper_date    
                                  )y
                                                                 
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_no,   
				                            item_name

                                ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  t_da_saleman_deduct_flow.item_no,
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man, t_da_saleman_deduct_flow.item_no
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no AND a.item_no = b.item_no
{2}
";
            }
            // condition fills {0} and tests columns of y. condition1 fills {1} and tests the
            // deduction flow and its joined item row. condition2 fills {2} and tests the outer
            // result aliased a. Each user filter is appended to both condition and condition1, so
            // sales and deductions cover the same slice.
            StringBuilder condition = new StringBuilder();
            StringBuilder condition1 = new StringBuilder();
            StringBuilder condition2 = new StringBuilder();
            // A key that is present but holds blank or whitespace-only text adds no filter, the
            // same as a missing key.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The same @beginDate parameter bounds both the sales dates and the deduction flow
                // dates, so the caller binds it once.
                condition.Append(" AND y.oper_date >= @beginDate ");
                condition1.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.oper_date <= @endDate ");
                condition1.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE with a bound parameter adds no wildcards of its own, so the value passed as
                // @branch_no decides whether this is an exact or a pattern match. The same holds
                // for the other LIKE filters below.
                condition.Append(" AND y.branch_no LIKE @branch_no");
                condition1.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.sale_id LIKE @sale_man");
                condition1.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.item_clsno LIKE @item_clsno");
                // On the deduction side, category and brand are tested on the t_bd_item_info row
                // that subquery b inner-joins. A flow row whose item is missing from item info is
                // therefore dropped there too.
                condition1.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.item_brand LIKE @item_brand");
                condition1.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            //明细中
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item filter matches on t_bd_item_info.item_no, which the join in b keeps
                // equal to the flow row's item_no.
                condition.Append(" AND y.item_no LIKE @item_no");
                condition1.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            // Both variables are filled by CheckDataGrant and read only when authorization is on.
            DataRightType drt;
            string values;

            // usePriceDataAuthorization turns data authorization on. hasDataGrant tells whether the operator has a grant, with its
            // type in drt and the granted codes in values. values is placed into IN(...) as text,
            // so it must already be a valid SQL value list.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant runs even when authorization is off; its result is then ignored.
            bool hasDataGrant = CheckDataGrant(currentOperId, out drt, out values);

            if (usePriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    // Only Brand and Category grants add a restriction. Any other DataRightType
                    // leaves the filters unchanged.
                    if (drt == DataRightType.Brand)
                    {
                        // When the system value brand_one_level_6bit is "1", brands must match a
                        // granted code exactly. Otherwise the first two or the first one
                        // characters are compared, so a granted code "01" matches brand "0123"
                        // through its two-character prefix.
                        string b = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (b == "1")
                        {
                            condition.AppendFormat(" AND (y.item_brand IN({0})) ", values);
                            condition1.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", values);
                        }
                        else
                        {
                            condition.AppendFormat(" AND (left(y.item_brand,2) IN({0}) OR  left(y.item_brand,1) IN({0})) ", values);
                            condition1.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", values);
                        }
                    }
                    else if (drt == DataRightType.Category)
                    {
                        // Category grants always use prefix matching. A granted code "5" matches
                        // class "5102" through its first character, and "51" matches it through
                        // its first two.
                        condition.AppendFormat(" AND (left(y.item_clsno,2) IN({0}) OR left(y.item_clsno,1) IN({0})) ", values);
                        condition1.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", values);
                    }
                }
                else
                {
                    // Authorization is on but the operator has no grant. Only the sales filter
                    // gets 1=2, but that empties subquery a. Since a is the left side of the outer
                    // join, the whole report then returns no rows.
                    condition.Append(" AND 1=2");
                }
            }
            //门店权限
            string grantBranchs = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Branch rights go only into condition2 and compare the first four characters of
            // a.branch_no after the join. Operator 1001 skips this block and sees every branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchs))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // grantBranchs is compared with = here, so in this case it must be a
                            // single SQL literal. The area-login case below places it inside
                            // IN(...), where a list is allowed.
                            condition2.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchs + " or (trade_type = '1' and branch_no =" + grantBranchs + ") )");
                        }
                        else
                        {
                            // For a non-header branch, rows are limited to the one granted branch
                            // code.
                            condition2.Append(" AND left(a.branch_no,4)=" + grantBranchs);
                        }
                    }
                    else
                    {
                        // When no branch is granted, 1=2 makes the result empty.
                        condition2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // For an area login, rows are limited to the granted list. Branches with
                    // trade_type '1' are then removed even if they were granted.
                    if (!string.IsNullOrEmpty(grantBranchs))
                    {
                        condition2.Append(" AND left(a.branch_no,4) IN(" + grantBranchs + ")");
                        condition2.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        condition2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For this case, grantBranchs is only checked for emptiness; its value is not
                    // used in the filter. Rows are kept unless their branch has a header other
                    // than '0000' or trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranchs))
                    {
                        condition2.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        condition2.Append(" AND 1=2");
                    }
                }
            }


            // An empty builder leaves its placeholder empty. A non-empty one becomes WHERE 1=1
            // followed by the appended pieces, which is why every piece begins with AND. res3
            // applies after the join, so it limits the final rows rather than the sums.
            string res1 = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            string res2 = condition1.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition1.ToString()) : "";
            string res3 = condition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition2.ToString()) : "";
                        
            // Because the template goes through string.Format, any literal brace added to either
            // SQL text must be doubled. Otherwise formatting fails at runtime.
            string res = string.Format(executeSql, res1, res2, res3);


            return res;

        }

        /// <summary>
        /// 设置默认排序字段 门店号
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch_no when the request gives no sort, so rows from the same
            // branch appear together.
            return "branch_no";
        }

    }
}
