/*
 * Builds the SQL for a per-salesperson sales report. The inner query totals sale money and
 * quantity from the sale flow for each receipt, salesperson and sell way. The outer query
 * left-joins each receipt's change payments from the pay flow and subtracts them to get the real
 * amount. GetSqlString fills the template's single {0} slot with a WHERE clause built from
 * optional conditions and branch-permission rules. GetParams has to add a parameter for exactly
 * the conditions that clause names, so both use the same presence test. The remaining overrides
 * give the base class the total-row columns and the default sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Supplies SQL text, parameters, totals and sort to BaseReportAppService, and each result row
    /// binds to RptSaleManBillDTO.
    /// </summary>
    public class RptSaleManBillAppService : BaseReportAppService<RptSaleManBillDTO>
    {
        /// <summary>
        /// A condition counts only when its key exists and its value, once trimmed, is not empty,
        /// so a blank or whitespace-only value adds no filter. All filters land inside the inner
        /// select on alias a, so they act on sale-flow rows before grouping.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns (B) are negated in money and quantity, while gifts (C) add zero money but
            // keep their quantity. Sale A 100 and return B 30 on one salesperson give sale_money
            // 70. Because ISNULL runs before the CASE, a null sale_man and a stored '999' both
            // come out as '9999', and an empty one as '999'. Change rows are pay_way 'CHG',
            // negated for B and zeroed for C, matched on flow_no and sell_way. A receipt of 100
            // with 20 change gives chg_amt 20 and real_amt 80.
            string tempSql = @"
            select 
            sale_man, a.sell_way,sale_name,sell_way_name,
            sum(sale_money) as sale_money,
            sum(sale_qty) as sale_qty,
            sum(round(isnull(b.pay_amount,0.00),4)) AS chg_amt,
            SUM(round(isnull(a.sale_money,0.00),4)) - sum(round(isnull(b.pay_amount,0.00),4)) as real_amt        
             from 
            (SELECT  flow_no ,sell_way,( CASE ISNULL( sale_man, '999') WHEN '' THEN '999' WHEN '999' THEN '9999' ELSE  sale_man END ) AS sale_man ,                        
                    ISNULL(( SELECT sale_name
                             FROM   t_rm_saleman
                             WHERE   sale_man = t_rm_saleman.sale_id
                           ), '默认营业员') AS sale_name , 
                    ( CASE  sell_way WHEN 'A' THEN '销售' WHEN 'B' THEN '退货' WHEN 'C' THEN '赠送' ELSE '其他' END ) AS sell_way_name , 
                    SUM(CASE  sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 *  sale_money ELSE  sale_money END) AS sale_money ,
                    SUM(CASE  sell_way WHEN 'B' THEN - sale_qnty ELSE  sale_qnty END) AS sale_qty 
                   FROM    t_rm_saleflow a    {0} 
            GROUP BY sale_man, sell_way,flow_no
            )a  
            left join 
            (
            select flow_no,sell_way,sum(sale_amount) as sale_amount,sum(CASE  sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 *  pay_amount ELSE  pay_amount END ) as pay_amount from t_rm_payflow 
            where pay_way='CHG' group by flow_no,sale_amount,sell_way
            ) b 
            on a.flow_no =b.flow_no and a.sell_way= b.sell_way 
            group by sale_man, a.sell_way,sale_name,sell_way_name ";
            // Holds only " AND ..." fragments, so each append can start with AND and the WHERE 1=1
            // prefix is added once at the end.
            StringBuilder sbWhere = new StringBuilder();

            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Style 20 cut to 10 characters turns oper_date into its day. This makes the row's
                // time of day irrelevant to both date bounds.
                sbWhere.Append(" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of branch_no are tested, and GetParams appends
                // '%'. An input of "00" therefore matches any store code starting with 00.
                sbWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man")
                && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Matches the raw stored sale_man as a prefix, not the '999'/'9999' value the
                // select produces.
                sbWhere.Append(" AND a.sale_man LIKE @sale_man");
            }



            // The returned text is spliced into the SQL as-is. It is compared with = in the
            // branch-header case and placed inside IN(...) in the area case.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator id "1001" skips every branch restriction below.
            if (currentOperId != "1001")
            {
                // Logged in at a branch other than "0000": a branch header sees the branches whose
                // branch_header equals the grant and any trade_type '1' branch equal to it, while
                // any other branch sees only its own four-character code.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                + grantBranch + " or (trade_type = '1' and branch_no ="
                                + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // 1=2 keeps the SQL valid while returning no rows when no branch is
                        // granted.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != "
                                 + "'0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }


            // With no fragments the slot becomes empty and the inner select has no WHERE. The
            // template must hold no other braces, because string.Format would read them as format
            // items.
            string finalSql = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string sql = string.Format(tempSql, finalSql);
            return sql;
        }

        /// <summary>
        /// Names the outer query's aliases, so renaming a column in GetSqlString requires the same
        /// change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(chg_amt) as chg_amt,SUM(real_amt) as real_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        /// <summary>
        /// Adds a parameter only under the same presence test GetSqlString uses. A clause naming a
        /// parameter that is not added makes the query fail when it runs.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date;
                // If the token converts to null, the lower bound falls back to 1900-01-01.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date;
                // If the token converts to null, the upper bound falls back to 9999-01-01.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    // When the end day is today or later and a time is supplied, that time becomes
                    // the bound: an end of today with time 14:30 gives today 14:30. Otherwise day
                    // D becomes D 23:59:59.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                    }
                }

                sqlParams.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no")
                && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing '%' turns LIKE into a prefix match, so "01" is sent as "01%".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man")
                && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            return sqlParams;
        }
    }

    /// <summary>
    /// Property names match the query's column aliases. No column of this query is named
    /// qty_percent or money_percent.
    /// </summary>
    public class RptSaleManBillDTO : BaseReportDTO
    {
        /// <summary>
        ///营业员
        /// </summary>		
        public string sale_man { get; set; }
        /// <summary>
        /// Comes from t_rm_saleman, or '默认营业员' (default salesperson) when no record matches.
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        ///销售方式 A销售 B退货 C赠送
        /// </summary>		
        public string sell_way { get; set; }
        /// <summary>
        ///销售数量
        /// </summary>		
        public decimal? sale_qty { get; set; }
        /// <summary>
        ///数量占比
        /// </summary>		
        public decimal? qty_percent { get; set; }
        /// <summary>
        ///销售金额
        /// </summary>		
        public decimal? sale_money { get; set; }
        /// <summary>
        ///金额占比
        /// </summary>		
        public decimal? money_percent { get; set; }
        /// <summary>
        ///找零金额
        /// </summary>		
        public decimal? chg_amt { get; set; }
        /// <summary>
        /// 实际销售额
        /// </summary>
        public decimal? real_amt { get; set; }
        /// <summary>
        ///销售方式
        /// </summary>		
        public string sell_way_name { get; set; }
    }
}
