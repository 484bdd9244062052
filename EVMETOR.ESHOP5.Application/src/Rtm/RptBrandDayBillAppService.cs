/*
 * Produces a per-brand, per-branch sales report that splits sale flow lines into separate sale,
 * return and gift columns plus net totals, reusing RptBrandBillDTO for its rows. GetSqlString
 * builds the aggregate SQL and a WHERE clause from the optional conditions and the operator's
 * branch grants, following the same rules as the brand summary service. GetParams supplies values
 * for exactly the placeholders that were added. GetSumSqlString and GetDefaultSort give the totals
 * expression and the default sort.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptBrandDayBillAppService : BaseReportAppService<RptBrandBillDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // There is no sell_way grouping, so each brand and branch yields one row. sale_money
            // and sale_qty count only A, ret_money and ret_qty are positive sums of B, and giv_qty
            // sums C quantity. all_money takes every code except B and C, minus B, and all_qty
            // includes C quantity. For example, A 100/4, B 20/1 and C 0/2 give sale_money 100,
            // ret_money 20, all_money 80 and all_qty 5. chg_amt shares each flow's CHG total by
            // raw line money.
            string _sql = @" 
                        SELECT b.item_brand,b.item_brandname,ta.branch_clsno,tb.branch_no,tb.branch_name,ta.branch_clsname, 
                               SUM(CASE a.sell_way WHEN 'A' THEN a.sale_money ELSE 0 END) AS sale_money ,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_qnty ELSE 0 END) AS sale_qty , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_money ELSE 0 END) AS ret_money , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_qnty ELSE 0 END) AS ret_qty , 
                        SUM(CASE a.sell_way WHEN 'C' THEN a.sale_qnty ELSE 0 END) AS giv_qty ,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) AS all_money ,
                        SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS all_qty ,
                        sum(round((CASE WHEN isnull(payflow.sale_amount,0.00) = 0.00 THEN 0.00 else a.sale_money / payflow.sale_amount end) *isnull(payflow.pay_amount,0.00),4)) AS chg_amt,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) - 
                        sum(round((CASE WHEN isnull(payflow.sale_amount,0.00) = 0.00 THEN 0.00 else a.sale_money / payflow.sale_amount end) *isnull(payflow.pay_amount,0.00),4)) as real_amt
                        FROM    t_rm_saleflow a with(nolock)

                        inner join t_bd_item_info t on t.item_no=a.item_no
                        inner join t_bd_item_brand b on t.item_brand=b.item_brand

                        left join t_bd_branch_info tb on tb.branch_no=a.branch_no
                        left join t_bd_branch_area ta on ta.branch_clsno=tb.branch_clsno 
                        left JOIN (select flow_no,sale_amount,sum(pay_amount) as pay_amount from t_rm_payflow where pay_way='CHG' group by flow_no,sale_amount) payflow  ON a.flow_no=payflow.flow_no
                        {0}
                        GROUP BY b.item_brand,b.item_brandname,ta.branch_clsno,tb.branch_no,ta.branch_clsname,tb.branch_name
                            ";

            // Conditions become ' AND ...' clauses placed after 'WHERE 1=1' in the {0} slot before
            // GROUP BY; an empty builder leaves the query without a WHERE.
            StringBuilder sbWhere = new StringBuilder();

            // Row dates are reduced to their yyyy-mm-dd text, which SQL Server converts back to
            // midnight of that day for the comparison, so both bounds act on whole days.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
            }

            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A prefix match on the first four characters of the branch number, using the '%'
                // that GetParams appends.
                sbWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            //品牌
            if (conditions.ContainsKey("brand_id") && !string.IsNullOrEmpty(conditions["brand_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_brand LIKE @brand_id");
            }

            // The branch restriction matches the summary report: operator '1001' is exempt, an
            // empty grant string yields 'AND 1=2' and no rows, and branchStr is spliced into the
            // SQL as text.
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // A header branch sees its subordinate branches plus the trade_type '1'
                        // branch equal to branchStr; any other branch sees only rows whose prefix
                        // equals branchStr.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(a.branch_no,4)=" + branchStr);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {

                    // Area login at branch '0000': only granted branches are included, and
                    // trade_type '1' branches are excluded.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) IN(" + branchStr + ")");
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Without area login, the grant string only has to be non-empty; the clause
                    // excludes branches under another header as well as trade_type '1' branches.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            string whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            string result = string.Format(_sql, whereStr);

            return result;
        }

        /// <summary>
        /// Sums each numeric alias of the main SELECT, including the split return and gift columns,
        /// to form the totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(ret_qty) AS ret_qty,SUM(ret_money) AS ret_money,SUM(giv_qty) AS giv_qty,SUM(all_qty) AS all_qty,SUM(all_money) AS all_money,SUM(chg_amt) as chg_amt,SUM(real_amt) as real_amt";
    }

        /// <summary>
        /// 排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

        /// <summary>
        /// 参数化查询
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            // Uses the same key tests as GetSqlString, so parameters and placeholders stay paired;
            // a begin date that converts to null falls back to the year-1900 constant.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue == true)
                {
                    bDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue == true)
                {
                    // When the end day is today or later and a time is supplied, that time is the
                    // bound; otherwise a day D becomes D 23:59:59, and a null conversion keeps the
                    // year-9999 constant.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        eDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", eDate));
            }
            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed input plus '%' forms the LIKE prefix pattern, so '00' becomes '00%'.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("brand_id") && !string.IsNullOrEmpty(conditions["brand_id"].ToObject<string>().Trim()))
            {
                // Brand input gets the same trailing '%', making the brand filter a prefix match
                // on item_brand.
                sqlParams.Add(new SqlParameter("@brand_id", conditions["brand_id"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
    }
}
