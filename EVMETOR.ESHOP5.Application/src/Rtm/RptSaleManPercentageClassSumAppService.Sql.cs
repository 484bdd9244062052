/*
 * Builds the T-SQL text for the salesman commission report totalled by item class. A sales setting
 * chooses one of two query templates, one that also works out gross profit from cost prices and
 * one that leaves profit out. Each template sums daily salesman sales per branch, salesman and
 * class into `a`, left-joins the deduction flow totals `b` on the same three keys, and derives the
 * deduction rate. Report conditions, item data rights and branch grants are gathered into three
 * WHERE clauses, which are formatted into the template's {0}, {1} and {2} slots. The finished SQL
 * string is returned, and GetDefaultSort supplies branch_no as the default ordering.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 业务员提成按类别汇总报表
    /// </summary>
    public partial class RptSaleManPercentageClassSumAppService : Core.BaseReportAppService<RptSaleManPercentageClassSumDTO>
    {

        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <param name="conditions">报表条件</param>
        /// <param name="currentOperId">当前操作员编码</param>
        /// <param name="currentBranchNo">当前门店编</param>
        /// <param name="currentBranchTradeType">当前门店经营方式</param>
        /// <param name="isAreaLogin">是否为地区管理员登录</param>
        /// <param name="currentAreaNo">当前登录地区编码</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 数据表
            // Holds a format template, not finished SQL: {0} filters the per-day rows `y`, {1}
            // filters the deduction flow rows, and {2} filters the joined result. The SQL must
            // contain no other braces, or string.Format at the end will fail.
            string tableName;
            // The profit version runs only when RptSalemanProfit() returns exactly 1; any other
            // value selects the template without profit columns.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Profit per class is sales money minus the sum of cost_qty * cp. Example: pos_qty
                // 10, pos_ret_qty 2, pos_send_qty 1 gives sale_qty 8 and cost_qty 9; with cp 5 and
                // sale_money 100, profit_amt = 100 - 45 = 55 and profit_rate = 0.55. cp comes from
                // t_da_jxc_daysum for the same item and date, matched on the first four characters
                // of the branch, and falls back to the daysum cost_price, then 0. Deduction rows
                // with an empty or null sale_id add their profit_amt into deduct_amt and add 0 to
                // break_amt; other rows put profit_amt into break_amt.
                tableName = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_clsno,   
                                a.item_clsname,     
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
                                   SELECT   branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_clsno,   
			                                item_clsname,  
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
						                        t_bd_item_info.item_clsno,   
						                        t_bd_item_cls.item_clsname, 
                                                s.oper_date,  
                                                item_brand,
                                                t_bd_item_info.item_no,
						                        sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                send_qty = s.pos_send_qty ,
                                                return_qty = s.pos_ret_qty,
						                        sale_money = s.pos_amt - s.pos_ret_amt,
						                        cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
						                        case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                          FROM      t_da_saleman_daysum S
							                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = S.item_no
							                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = S.sale_id
							                        LEFT JOIN t_bd_branch_info f ON S.branch_no = f.branch_no                    
							                        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
							                        left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                           and left(s.branch_no,4) =  m.branch_no
								                           and s.oper_date = m.oper_date    
          
                                  )y
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_clsno,   
			                                item_clsname 
                                ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  t_bd_item_info.item_clsno,
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man, t_bd_item_info.item_clsno
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no AND a.item_clsno = b.item_clsno
{2}
";
            }
            else
            {
                // Identical to the profit template except that the cost join and the profit_amt
                // and profit_rate columns are left out, so those two DTO properties get no values
                // from this query. Changes to the shared parts must be made in both templates.
                tableName = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_clsno,   
                                a.item_clsname,     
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
                                   SELECT   branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_clsno,   
			                                item_clsname,  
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
						                        t_bd_item_info.item_clsno,   
						                        t_bd_item_cls.item_clsname, 
                                                s.oper_date,  
                                                item_brand,
                                                t_bd_item_info.item_no,
						                        sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                send_qty = s.pos_send_qty ,
                                                return_qty = s.pos_ret_qty,
						                        sale_money = s.pos_amt - s.pos_ret_amt
						                        --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
						                        --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                          FROM      t_da_saleman_daysum S
							                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = S.item_no
							                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = S.sale_id
							                        LEFT JOIN t_bd_branch_info f ON S.branch_no = f.branch_no                    
							                        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
							                        --left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                          -- and left(s.branch_no,4) =  m.branch_no
								                          -- and s.oper_date = m.oper_date    
          
                                  )y
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_clsno,   
			                                item_clsname 
                                ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  t_bd_item_info.item_clsno,
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man, t_bd_item_info.item_clsno
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no AND a.item_clsno = b.item_clsno
{2}";
            }
            #endregion

            #region 查询条件
            //业务日期
            StringBuilder sb_where_daysum = new StringBuilder();
            // Feeds placeholder {1}. Every filter that narrows the sales side is repeated here, so
            // the deduction totals cover the same rows that `a` joins to.
            StringBuilder sb_where_flow = new StringBuilder();
            // Feeds placeholder {2}, which is applied after the join and can therefore refer only
            // to columns of `a` and `b`.
            StringBuilder sb_where_grant_class = new StringBuilder();
            //处理报表条件
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Only the parameter name is written into the SQL. The query expects @beginDate,
                // and likewise the other @ names below, to be bound under exactly these names when
                // it is executed.
                sb_where_daysum.Append(" AND y.oper_date >= @beginDate ");
                sb_where_flow.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }

            // End dates use <=, so both bounds are inclusive.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb_where_daysum.Append(" AND y.oper_date <= @endDate ");
                sb_where_flow.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }

            // LIKE matches exactly when the bound value has no wildcards, and by pattern when it
            // does.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // y carries the branch number from t_bd_branch_info, so sales rows whose branch is
                // missing from that table have a NULL branch_no and fail this test.
                sb_where_daysum.Append(" AND y.branch_no LIKE @branch_no");
                sb_where_flow.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb_where_daysum.Append(" AND y.sale_id LIKE @sale_man");
                sb_where_flow.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }

            // The class filter on the flow side goes through t_bd_item_info, because the deduction
            // flow rows are keyed by item_no and get their class only from that join.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb_where_daysum.Append(" AND y.item_clsno LIKE @item_clsno");
                sb_where_flow.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            // Brand and item filters narrow rows before grouping, so a class total then covers
            // only the matching brands or items.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb_where_daysum.Append(" AND y.item_brand LIKE @item_brand");
                sb_where_flow.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb_where_daysum.Append(" AND y.item_no LIKE @item_no");
                sb_where_flow.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            // rightType and clsGrant are read only when price authorization is on and
            // CheckDataGrant succeeds.
            DataRightType rightType;
            string clsGrant;
            //判断是否开启取价关联
            bool isUsePriceAuth = this.UsePriceDataAuthorization();
            //检查商品类型或商品品牌权限
            bool result = this.CheckDataGrant(currentOperId, out rightType, out clsGrant);

            //开启权限验证
            if (isUsePriceAuth)
            {
                //检查商品类型或商品品牌权限
                if (result)
                {
                    //品牌权限
                    if (rightType == DataRightType.Brand)
                    {
                        // The setting decides whether brand grants are full brand codes or code
                        // prefixes.
                        string brand_onelevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        #region 品牌控制
                        // Only the exact string "1" switches to whole-code matching; any other
                        // value, including the default "0", uses prefix matching.
                        if (brand_onelevel == "1")
                        {
                            // clsGrant is placed into IN(...) as raw SQL text, so it must already
                            // be a list of quoted codes.
                            sb_where_daysum.Append(string.Format(" AND (y.item_brand IN({0})) ", clsGrant));
                            sb_where_flow.Append(string.Format(" AND (t_bd_item_info.item_brand IN({0})) ", clsGrant));
                        }
                        else
                        {
                            // A brand passes when its first two or its first one characters are in
                            // the grant list. Example: brand "0305" passes for a grant of '03' or
                            // '0'.
                            sb_where_daysum.Append(string.Format(" AND (left(y.item_brand,2) IN({0}) OR  left(y.item_brand,1) IN({0})) ", clsGrant));
                            sb_where_flow.Append(string.Format(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", clsGrant));
                        }
                        #endregion
                    }
                    //商品类型
                    else if (rightType == DataRightType.Class)
                    {
                        // Class grants always use prefix matching. Example: class "0203" passes
                        // when the grant list holds '02' or '0'.
                        sb_where_daysum.Append(string.Format(" AND (left(y.item_clsno,2) IN({0}) OR left(y.item_clsno,1) IN({0})) ", clsGrant));
                        sb_where_flow.Append(string.Format(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", clsGrant));
                    }
                }
                //结果不成功则过虑数据
                else
                {
                    // Only the sales side is emptied. Because `b` is left-joined onto `a`, an
                    // empty `a` means the whole report returns no rows.
                    sb_where_daysum.Append(" AND 1=2");
                }
            }

            //门店过虑
            string grant_branch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator id "1001" skips all branch filtering and sees every branch.
            if (currentOperId != "1001")
            {
                // Every comparison below uses left(a.branch_no,4), so longer branch codes are
                // matched by their first four characters.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grant_branch))
                    {
                        // grant_branch is joined into the SQL as raw text in every case below, so
                        // it must already carry its own quoting.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees every branch whose branch_header equals the
                            // grant, plus the branch with that number when its trade_type is '1'.
                            sb_where_grant_class.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grant_branch + " or (trade_type = '1' and branch_no =" + grant_branch + ") )");
                        }
                        else
                        {
                            // A branch that is not a header sees only rows whose four-character
                            // prefix equals its granted branch.
                            sb_where_grant_class.Append(" AND left(a.branch_no,4)=" + grant_branch);
                        }
                    }
                    else
                    {
                        // An empty grant returns no rows instead of falling back to no filter at
                        // all.
                        sb_where_grant_class.Append(" AND 1=2");
                    }
                }
                else
                {
                    // Within this else, currentBranchNo is already "0000", so only isAreaLogin
                    // decides between the area case and the general case.
                    if (currentBranchNo == "0000"
                     && isAreaLogin == true)
                    {
                        if (!string.IsNullOrEmpty(grant_branch))
                        {
                            // Area logins are limited to the granted branch list.
                            sb_where_grant_class.Append(" AND left(a.branch_no,4) IN(" + grant_branch + ")");
                            // Area logins also lose any branch whose trade_type is '1', even when
                            // that branch is in the granted list.
                            sb_where_grant_class.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            sb_where_grant_class.Append(" AND 1=2");
                        }
                    }
                    //超市经营方式时
                    else if (currentBranchNo == "0000")
                    {
                        // Here grant_branch decides only whether rows are shown at all; its value
                        // is not written into the filter.
                        if (!string.IsNullOrEmpty(grant_branch))
                        {
                            // Keeps only branches that are not in t_bd_branch_info with a header
                            // other than '0000' or with trade_type '1'. Branches missing from that
                            // table therefore pass.
                            sb_where_grant_class.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            sb_where_grant_class.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion
            // "WHERE 1=1" lets every fragment begin with AND. An empty builder yields an empty
            // string, so its placeholder disappears and no WHERE is emitted.
            string where_daysum = sb_where_daysum.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb_where_daysum.ToString()) : "";
            string where_flow = sb_where_flow.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb_where_flow.ToString()) : "";
            string where_grant = sb_where_grant_class.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb_where_grant_class.ToString()) : "";
            // The argument order must match the slots: daysum filters to {0}, flow filters to {1},
            // branch grants to {2}.
            string strSql = string.Format(tableName, where_daysum, where_flow, where_grant);
            return strSql;
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Must name a column of the final SELECT; branch_no comes from `a` there.
            return "branch_no";
        }

    }
}
