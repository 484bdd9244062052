/*
 * Builds the T-SQL text for a salesperson commission summary report, with one row per branch and
 * salesperson that pairs sales totals with commission (deduction) totals. GetSqlString chooses one
 * of two query templates based on the sale setting RptSalemanProfit, then fills three
 * placeholders: {0} filters the daily sales rows, {1} filters the deduction-flow rows, and {2}
 * filters the joined result by the operator's branch rights. Query conditions are appended to both
 * sales and deduction filters in parallel, so both sides cover the same dates, branches,
 * salespeople and items. The finished SQL string is returned, GetDefaultSort supplies branch_no as
 * the ordering column, and RptSalemanPercentageSumDTO carries the result columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

/*业务员提成汇总表APP服务*/
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleManPercentageSumAppService : BaseReportAppService<RptSaleManPercentageSumDTO>
    {

        /// <summary>
        /// Creates the sale-setting service that GetSqlString consults on each call to pick between
        /// the profit and non-profit templates.
        /// </summary>
        public RptSaleManPercentageSumAppService()
        {
            _saleSet = new Domain.Rtm.Implement.SaleSettingService();
        }

        /// <summary>
        /// Returns complete SQL rather than executing it; the conditions keys beginDate, endDate,
        /// branch_no, sale_man, item_clsno, item_brand and item_no each add a filter only when
        /// present and non-blank after trimming.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 检索Sql
            string sql = "";
            // A setting value of exactly 1 selects the template with profit columns; any other
            // value selects the reduced template.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Subquery a sums daily sales per branch and salesperson; subquery b sums
                // deductions per branch and sale_man and is left-joined, so salespeople with sales
                // but no deductions still appear. Example: pos_qty 100, pos_ret_qty 15,
                // pos_send_qty 5 gives sale_qty 85 and cost_qty 90; with sale_money 1000 and cp 8,
                // profit_amt is 1000 - 720 = 280 and profit_rate 0.28. cp takes the cost price
                // from t_da_jxc_daysum for the same item and day, matched on the first four
                // characters of the branch, and falls back to s.cost_price, then 0.
                sql = @"
                SELECT  a.branch_no ,
                        a.branch_name ,
                        sale_man=a.sale_id ,
                        a.sale_name ,
                        a.sale_qty ,
                        a.send_qty ,
                        a.return_qty,
                        deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                        a.sale_money ,
                        profit_amt,
                        a.profit_rate,
                        dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                        ISNULL(b.break_amt, 0) AS break_amt,
                        (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                FROM    ( 
                                   select branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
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
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty=s.pos_send_qty ,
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
                                    sale_name
                        ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no 
{2}
";
            }
            else
            {
                // Same shape without the t_da_jxc_daysum join and without profit_amt and
                // profit_rate, so those DTO properties have no matching column here; deduct_qty is
                // also not coalesced, so it comes back null when b has no row.
                sql = @"
                SELECT  a.branch_no ,
                        a.branch_name ,
                        sale_man=a.sale_id ,
                        a.sale_name ,
                        a.sale_qty ,
                        a.send_qty ,
                        a.return_qty,
                        b.deduct_qty,
                        a.sale_money ,
                        --profit_amt,
                        --a.profit_rate,
                        dpfm_amt = ISNULL(b.deduct_amt, 0) ,
                        ISNULL(b.break_amt, 0) AS break_amt,
                        (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                FROM    ( 
                                   select branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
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
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty=s.pos_send_qty ,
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
                                    sale_name
                        ) a
LEFT JOIN (
  SELECT  t_da_saleman_deduct_flow.branch_no ,
  t_da_saleman_deduct_flow.sale_man ,
  deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN t_da_saleman_deduct_flow.deduct_amt + ISNULL(t_da_saleman_deduct_flow.profit_amt, 0) ELSE t_da_saleman_deduct_flow.deduct_amt END) AS deduct_amt,
  SUM(CASE WHEN ISNULL(t_da_saleman_deduct_flow.sale_id, '') = '' THEN 0.00 ELSE t_da_saleman_deduct_flow.profit_amt END) AS break_amt
  FROM t_da_saleman_deduct_flow
  INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
  {1}
  GROUP BY t_da_saleman_deduct_flow.branch_no, t_da_saleman_deduct_flow.sale_man
) b ON b.sale_man = a.sale_id AND b.branch_no = a.branch_no 
{2}
";
            }

            // sb collects filters for the sales rows ({0}), sb2 the matching filters for the
            // deduction flow ({1}), and sb3 branch-rights filters on the joined result ({2}).
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            StringBuilder sb3 = new StringBuilder();

            /*拼接条件*/
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Filters use named parameters such as @beginDate instead of embedding the
                // condition values in the SQL text.
                sb.Append(" AND y.oper_date >= @beginDate ");
                sb2.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.oper_date <= @endDate ");
                sb2.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE lets a branch value that carries wildcards match several branches; without
                // wildcards it behaves as an equality test.
                sb.Append(" AND y.branch_no LIKE @branch_no");
                sb2.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.sale_id LIKE @sale_man");
                sb2.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // On the sales side item columns come from the derived table y, while on the
                // deduction side they come from the joined t_bd_item_info, so both sides filter on
                // the same item attributes.
                sb.Append(" AND y.item_clsno LIKE @item_clsno");
                sb2.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.item_brand LIKE @item_brand");
                sb2.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND y.item_no LIKE @item_no");
                sb2.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            #region  授权单品、品牌
            // These initial values are replaced by the out arguments of CheckDataGrant.
            DataRightType dataRight = DataRightType.itemType;
            string dataValue = null;
            // Item and brand grants are only enforced when price data authorization is on;
            // otherwise no item restriction is added.
            bool checkPrice = UsePriceDataAuthorization();
            // dataValue is placed directly inside IN(...), so it has to be an already formatted
            // list of SQL literals.
            bool haveResult = CheckDataGrant(currentOperId, out dataRight, out dataValue);

            if (checkPrice)
            {
                if (haveResult)
                {
                    if (dataRight == DataRightType.brand)
                    {
                        /*一级品牌码长3*/
                        string brandLvlStr = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When brand_one_level_6bit is "1", brands must match a granted code
                        // exactly; otherwise a grant matches on the brand's first two or first one
                        // characters, e.g. brand "0312" passes with a grant of "03" or "0".
                        if (brandLvlStr == "1")
                        {
                            sb.AppendFormat(" AND (y.item_brand IN({0})) ", dataValue);
                            sb2.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataValue);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(y.item_brand,2) IN({0}) OR  left(y.item_brand,1) IN({0})) ", dataValue);
                            sb2.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataValue);
                        }
                    }
                    else if (dataRight == DataRightType.itemType)
                    {
                        // Category grants match the first two or first one characters of
                        // item_clsno, so granting a top-level category includes all of its
                        // subcategories.
                        sb.AppendFormat(" AND (left(y.item_clsno,2) IN({0}) OR left(y.item_clsno,1) IN({0})) ", dataValue);
                        sb2.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    // With authorization on but no grant found, the sales side is made empty;
                    // because b is left-joined onto a, no output row can appear either.
                    sb.Append(" AND 1=2");
                }
            }
            #endregion

            #region 左树权限
            // branchNo is concatenated into the SQL below, so it has to be a valid SQL value or
            // list as returned by GetGrantBranch.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all, so sb3 stays empty and {2}
            // becomes an empty string.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // For a branch header, rows from every branch whose branch_header equals
                        // branchNo are allowed, plus the branch itself when its trade_type is '1';
                        // all comparisons use the first four characters of a.branch_no.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            sb3.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {
                            // A non-header branch sees only rows whose first four branch
                            // characters equal branchNo.
                            sb3.Append(" AND left(a.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                    {
                        // No granted branch yields an always-false condition, so the report is
                        // empty.
                        sb3.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // For an area login at "0000", rows must fall within the granted branch list
                    // and exclude every branch whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        sb3.Append(" AND left(a.branch_no,4) IN(" + branchNo + ")");
                        sb3.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb3.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // Here branchNo only decides whether rows are shown; its value is not
                        // used, and the filter drops branches with a branch_header other than
                        // '0000' or with trade_type '1'.
                        sb3.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb3.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            // "WHERE 1=1" lets every collected fragment start with AND; an empty builder produces
            // no WHERE clause at all.
            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            string where2 = sb2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb2.ToString()) : "";

            string where3 = sb3.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb3.ToString()) : "";

            // Fills {0}, {1} and {2} in order; the filter text is passed as format arguments, so
            // any braces inside it are not treated as placeholders.
            string query = string.Format(sql, where, where2, where3);

            return query;
            #endregion
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Used when the caller supplies no sort; branch_no is an output column in both
            // templates, so ordering by it is always valid.
            return "branch_no";
        }

    }

    /*报表DTO*/
    public class RptSaleManPercentageSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 连锁号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 连锁名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 业务员编码
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 抽成金额（促销提成）
        /// </summary>
        public decimal? dpfm_amt { get; set; }
        /// <summary>
        /// 占比
        /// </summary>
        public decimal? rate { get; set; }

        /// <summary>
        /// 业务提成 
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 业务提成比例
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 送货数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 提成数量
        /// </summary>
        public decimal? deduct_qty { get; set; }

        /// <summary>
        /// 单品提成合计
        /// </summary>
        public decimal? break_amt { get; set; }
    }

}
