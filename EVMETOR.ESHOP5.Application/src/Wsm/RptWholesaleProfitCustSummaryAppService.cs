/*
 * Computes wholesale profit per branch and customer directly in SQL. Approved SO and RI sheets are
 * summed with RI lines negated, priced at each line's valid_price for sales and at the day's
 * cost_price from t_da_jxc_daysum for cost. Branch and customer names are then joined on.
 * GetSqlString adds optional filters and, for operators other than "1001", a branch restriction
 * from the login branch and GetGrantBranch. GetParams fills exactly the filters that the same
 * presence test enabled.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleProfitCustSummaryAppService : BaseReportAppService<RptWholesaleProfitCustSummaryDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sqlString = new StringBuilder();

            // Trace for one item with valid_price 5 and daily cost_price 3: an SO line of 10 and
            // an RI line of 2 give so_qty 8, so_amt 40, cost_amt 24, profit_amt 16 and profit_rate
            // 0.4. The inner join on daysum matches the first four characters of the branch, the
            // item and the work date as a yyyy-mm-dd string (style 120). Lines with no matching
            // day row therefore drop out of every total.
            sqlString.Append(@"SELECT t.branch_no, t.supcust_no, t.so_qty, t.so_amt, t.cost_amt,
d.branch_name, e.sup_name AS cust_name,
t.so_amt - t.cost_amt AS profit_amt,
CASE WHEN t.so_amt <> 0 THEN (t.so_amt - t.cost_amt) / t.so_amt ELSE 0.00 END AS profit_rate
FROM (
SELECT a.branch_no, a.supcust_no,
SUM(CASE a.trans_no WHEN 'SO' THEN b.real_qty ELSE -b.real_qty END) AS so_qty,
SUM(CASE a.trans_no WHEN 'SO' THEN b.real_qty ELSE -b.real_qty END * b.valid_price) AS so_amt,
SUM(CASE a.trans_no WHEN 'SO' THEN b.real_qty ELSE -b.real_qty END * c.cost_price) AS cost_amt
FROM t_wm_sheet_master a WITH(NOLOCK)
INNER JOIN t_wm_sheet_detail b WITH(NOLOCK) ON a.sheet_no = b.sheet_no
INNER JOIN t_da_jxc_daysum c WITH(NOLOCK) ON LEFT(a.branch_no, 4) = c.branch_no AND b.item_no = c.item_no AND CONVERT(CHAR(10), a.work_date, 120) = c.oper_date
WHERE a.approve_flag = '1'
AND a.trans_no IN ('SO', 'RI')
");


            // These conditions go into the inner query's WHERE, so they must be appended before
            // the GROUP BY text added at the end.
            if (conditions.ContainsKey("beginDate") && !(string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                sqlString.Append("AND a.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !(string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                sqlString.Append("AND a.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !(string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                sqlString.Append("AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("cust_no") && !(string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim())))
            {
                sqlString.Append("AND a.supcust_no LIKE @cust_no ");
            }
            if (currentOperId != "1001")  //admin
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

                // For a login branch other than "0000", an empty grant yields no rows through 1=2.
                // A header branch sees the branches whose branch_header is the grant, plus the
                // trade_type '1' branch equal to it. Any other branch sees only its own
                // four-character prefix.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlString.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sqlString.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sqlString.Append(" AND 1=2");
                    }
                }
                else
                {
                    // With login branch "0000" and an area login, rows are limited to the grant
                    // list and trade_type '1' branches are removed; an empty grant gives no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)//1.门店
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {

                            sqlString.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            sqlString.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            sqlString.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        if (currentBranchNo == "0000")//2.所有配送中心
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                            {
                                // Without an area login, only whether the grant is empty matters.
                                // Any branch whose branch_header is not '0000', or whose
                                // trade_type is '1', is dropped.
                                sqlString.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                            }
                            else
                            {
                                sqlString.Append(" AND 1=2");
                            }
                        }
                    }
                }


            }

            // Closes the aggregate. The LEFT JOINs keep rows whose branch or customer has no
            // master record, leaving branch_name or cust_name NULL.
            sqlString.Append(@" GROUP BY a.branch_no, a.supcust_no
) t
LEFT JOIN t_bd_branch_info d WITH(NOLOCK) ON t.branch_no = d.branch_no
LEFT JOIN t_bd_supcust_info e WITH(NOLOCK) ON t.supcust_no = e.supcust_no
");
            return sqlString.ToString();
        }

        /// <summary>
        /// The totals-row rate is recomputed from summed sales and cost rather than by adding row
        /// rates, and it is 0.00 when total sales are 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(so_qty) AS so_qty,
SUM(so_amt) AS so_amt,
SUM(cost_amt) AS cost_amt,
SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(so_amt) <> 0 THEN SUM(so_amt - cost_amt) / SUM(so_amt) ELSE 0.00 END AS profit_rate";
        }

        protected override string GetDefaultSort()
        {
            // Sorts on the aggregate's branch and customer columns, which the outer SELECT
            // exposes.
            return "branch_no, supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !(string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime defaultBeginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate != null)
                {
                    defaultBeginDate = beginDate.Value;
                }
                paras.Add(new SqlParameter("@beginDate", defaultBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !(string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime defaultEndDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate != null)
                {
                    //特殊处理当日的数据，如果为当日，则直接传入当前时间
                    if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        defaultEndDate = time.Value;
                    }
                    else
                    {
                        defaultEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", defaultEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !(string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The branch value plus % gives a prefix match.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToString() + "%"));
            }
            if (conditions.ContainsKey("cust_no") && !(string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim())))
            {
                // The customer code is wrapped in % on both sides, so "88" matches any supcust_no
                // containing 88.
                paras.Add(new SqlParameter("@cust_no", "%" + conditions["cust_no"].ToString() + "%"));
            }

            return paras;
        }
    }
}
