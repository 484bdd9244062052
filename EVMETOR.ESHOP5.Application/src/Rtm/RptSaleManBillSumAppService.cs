/*
 * Builds a sales summary per salesperson from the sale flow table. An inner query totals sales,
 * returns and gifts for each salesperson, sell way and flow number. It left-joins the CHG payment
 * totals for the same flow and sell way. An outer query then sums everything per salesperson and
 * subtracts the payments to get real_amt. GetSqlString writes the WHERE clause and the branch
 * restriction with named placeholders, and GetParams must supply a value for every placeholder
 * that GetSqlString emits.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManBillSumAppService : BaseReportAppService<RptSaleManBillSumDTO>
    {

        /// <summary>
        /// The {0} slot inside the inner query receives the WHERE clause built below, so every
        /// filter uses alias a and applies before grouping. Subquery b totals CHG payments per flow
        /// and sell way with the same signs as all_money. The outer query subtracts that total from
        /// all_money, both rounded to four places, to give real_amt.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sale_man is normalized before grouping. An empty code becomes 999, while NULL
            // (turned into 999 by ISNULL) and a literal 999 both become 9999. sale_name is looked
            // up with the raw code and falls back to 默认营业员. Sell way A counts as sale, B as return
            // and C as gift. all_money adds A, subtracts B and ignores C, while all_qty subtracts
            // B but adds both A and C. For example, 10 sold, 3 returned and 1 given gives all_qty
            // 8.
            string tmp = @" 
                select sale_man,sale_name,
                sum(sale_money) as sale_money ,
                sum(sale_qty) as sale_qty ,
                sum(ret_money) as ret_money ,
                sum(ret_qty) as ret_qty ,
                sum(giv_qty) as giv_qty ,
                sum(all_money) as all_money ,
                sum(all_qty) as all_qty ,
                sum(round(isnull(b.pay_amount,0.00),4)) AS chg_amt,
                SUM(round(isnull(a.all_money,0.00),4)) - sum(round(isnull(b.pay_amount,0.00),4)) as real_amt
                from 
                (SELECT  ( CASE ISNULL(a.sale_man, '999') WHEN '' THEN '999' WHEN '999' THEN '9999' ELSE a.sale_man END ) AS sale_man ,                        
                        ISNULL(( SELECT sale_name
                                 FROM   t_rm_saleman
                                 WHERE  a.sale_man = t_rm_saleman.sale_id
                               ), '默认营业员') AS sale_name , flow_no,sell_way,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_money ELSE 0 END) AS sale_money ,
                        SUM(CASE a.sell_way WHEN 'A' THEN a.sale_qnty ELSE 0 END) AS sale_qty , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_money ELSE 0 END) AS ret_money , 
                        SUM(CASE a.sell_way WHEN 'B' THEN a.sale_qnty ELSE 0 END) AS ret_qty , 
                        SUM(CASE a.sell_way WHEN 'C' THEN a.sale_qnty ELSE 0 END) AS giv_qty ,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) AS all_money ,
                        SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS all_qty 
                        FROM    t_rm_saleflow a  {0}
                GROUP BY a.sale_man, sell_way,flow_no
                )a  
                left join 
                (
                select flow_no,sell_way,sum(sale_amount) as sale_amount,sum(CASE  sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 *  pay_amount ELSE  pay_amount END) as pay_amount from t_rm_payflow 
                where pay_way='CHG' group by flow_no,sale_amount,sell_way
                ) b 
                on a.flow_no =b.flow_no and a.sell_way= b.sell_way 
                group by sale_man,sale_name
";

            //获取传进来的过滤条件
            StringBuilder condition = new StringBuilder();

            // Only the date part of oper_date is compared, since style 20 gives yyyy-mm-dd. Each
            // clause here names a parameter that GetParams adds under the same condition, so the
            // two methods must stay in step.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the stored branch number are matched against
                // the prefix pattern.
                condition.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            //salesman
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.sale_man LIKE @sale_man");
            }

            // The grant list text is put into the SQL as it stands, either as a single value or
            // inside an IN list.
            string gratList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 gets no branch restriction; every other operator is limited according
            // to the login branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // For a login branch other than 0000, an empty grant list adds 1=2, so no rows
                    // come back.
                    if (!string.IsNullOrEmpty(gratList))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees every branch whose header is the granted value,
                            // plus the branch with trade_type 1 whose number equals it.
                            condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + gratList + " or (trade_type = '1' and branch_no =" + gratList + ") )");
                        }
                        else
                        {
                            // A branch that is not a header sees only the granted branch.
                            condition.Append(" AND left(a.branch_no,4)=" + gratList);
                        }
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // A 0000 area login sees the granted branches, minus any branch with
                    // trade_type 1.
                    if (!string.IsNullOrEmpty(gratList))
                    {
                        condition.Append(" AND left(a.branch_no,4) IN(" + gratList + ")");
                        condition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {

                    // An empty grant list still blocks all rows here.
                    if (!string.IsNullOrEmpty(gratList))
                    {
                        // The clause keeps only branches that are not listed with a header other
                        // than 0000 or with trade_type 1.
                        condition.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        condition.Append(" AND 1=2");
                    }
                }
            }


            // With no clauses, as for operator 1001 with no filters, the {0} slot gets nothing and
            // the inner query reads every flow. Otherwise WHERE 1=1 lets every clause start with
            // AND.
            string whereCondition = condition.Length > 0 ? String.Format(" WHERE 1=1 {0}", condition.ToString()) : "";

            return String.Format(tmp, whereCondition);
        }
        protected override string GetSumSqlString()
        {
            // Each expression refers to a column alias of the outer query in GetSqlString.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(ret_qty) AS ret_qty,SUM(ret_money) AS ret_money,SUM(giv_qty) AS giv_qty,SUM(all_qty) AS all_qty,SUM(all_money) AS all_money,SUM(chg_amt) as chg_amt,SUM(real_amt) as real_amt";
        }

        protected override string GetDefaultSort()
        {
            return "sale_man";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A blank date adds no parameter. A non-blank value that converts to null gives the
            // 1900 floor or the far-future ceiling. An end date of today or later is replaced by
            // time when time is given.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var sqlBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate.HasValue)
                {
                    sqlBeginDate = beginDate.Value;
                }

                result.Add(new SqlParameter("@beginDate", sqlBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var sqlEndDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    // 如果该字段是当前时间以及之后的时间，则以传入的当前时间为准。
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        sqlEndDate = time.Value;
                    }
                    else
                    {
                        sqlEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", sqlEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            // The raw code stored in the flow table is matched as a prefix, not the normalized
            // 999/9999 form, so "12" matches 12 and 123.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + '%'));
            }


            return result;
        }
    }
}
