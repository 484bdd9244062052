/*
 * Builds the SQL for a report of daily takings per four-character branch code and salesperson,
 * with transaction count, signed amount and average per transaction. An inner query groups
 * t_rm_saleflow by branch prefix, day and sale_man. It filters by dates written into the SQL text,
 * by LIKE parameters and by the caller's granted branch list. The outer query adds branch and
 * salesperson names and an optional branch class filter. GetParams supplies only the LIKE
 * parameters, since the dates are inlined.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 客户消费报表-按销售员
    /// </summary>
    public class RptCustomerConsumeSaleManAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptCustomerConsumeSaleManDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId = "", string currentBranchNo = "", string currentBranchTradeType = "", bool isAreaLogin = false, string currentAreaNo = "")
        {
            StringBuilder sqlSB = new StringBuilder();
            sqlSB.Append("SELECT a.branch_no, a.oper_date, a.sale_man, a.pos_qty, a.pos_amt,\r\n");
            // pos_qty counts distinct flow_no values, so 3 flows totalling 150 give avg_price 50;
            // a zero count gives 0 instead of dividing.
            sqlSB.Append("CASE WHEN ISNULL(a.pos_qty, 0) <> 0 THEN a.pos_amt / a.pos_qty ELSE 0 END AS avg_price,\r\n");
            sqlSB.Append("b.branch_name, c.sale_name\r\n");
            sqlSB.Append("FROM (\r\n");
            // Style 23 yields yyyy-mm-dd, so rows group by calendar day.
            sqlSB.Append("  SELECT LEFT(branch_no, 4) AS branch_no, CONVERT(char(10), oper_date, 23) AS oper_date, sale_man,\r\n");
            sqlSB.Append("  COUNT(DISTINCT flow_no) AS pos_qty,\r\n");
            // Returns (sell_way B) are subtracted; every other code, including C, adds its
            // sale_money.
            sqlSB.Append("  SUM(CASE sell_way WHEN 'B' THEN -sale_money ELSE sale_money END) AS pos_amt\r\n");
            sqlSB.Append("  FROM t_rm_saleflow WITH(NOLOCK)\r\n");

            List<string> whereConds = new List<string>();
            string dateTemp;
            DateTime tempDate;
            if (conditions.ContainsKey("beginDate"))
            {
                dateTemp = conditions["beginDate"].ToString().Trim();
                // A value that is empty or fails DateTime.TryParse adds no bound. A parsed day
                // becomes an inline literal from its start, and endDate below runs to 23:59:59 of
                // its day.
                if (dateTemp.Length > 0 && DateTime.TryParse(dateTemp, out tempDate))
                {
                    whereConds.Add(string.Format("oper_date >= '{0:yyyy-MM-dd 00:00:00}'", tempDate));
                }
            }
            if (conditions.ContainsKey("endDate"))
            {
                dateTemp = conditions["endDate"].ToString().Trim();
                if (dateTemp.Length > 0 && DateTime.TryParse(dateTemp, out tempDate))
                {
                    whereConds.Add(string.Format("oper_date <= '{0:yyyy-MM-dd 23:59:59}'", tempDate));
                }
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                whereConds.Add("branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                whereConds.Add("sale_man LIKE @sale_man");
            }
            // A null list adds no branch limit. An empty list discards every filter and adds 1 =
            // 2, so no rows come back.
            List<string> authorized = GetGrantBranchList(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (authorized != null)
            {
                if (authorized.Count == 0)
                {
                    whereConds.Clear();
                    whereConds.Add("1 = 2");
                }
                else
                {
                    // Each code is wrapped in quotes with any inner quote doubled, so AB'C is
                    // written as 'AB''C'.
                    string heads = string.Format("LEFT(branch_no, 4) IN ({0}) ",
                        string.Join(",", authorized.Select(b => string.Format("'{0}'", (b ?? "").Replace("'", "''")))));
                    whereConds.Add(heads);
                }
            }

            if (whereConds.Count > 0)
            {
                // The first condition is prefixed with WHERE and each later one with AND.
                string headWord = "WHERE";
                foreach (string cond in whereConds)
                {
                    sqlSB.AppendFormat("{0} {1} ", headWord, cond);
                    headWord = "AND";
                }
            }

            sqlSB.Append("GROUP BY LEFT(branch_no, 4), CONVERT(char(10), oper_date, 23), sale_man\r\n");
            sqlSB.Append(") a\r\n");
            sqlSB.Append("LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no\r\n");
            sqlSB.Append("LEFT JOIN t_rm_saleman c WITH(NOLOCK) ON a.sale_man = c.sale_id\r\n");

            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                // This filter sits on the outer query because branch_clsno comes from the joined
                // branch table. Rows whose branch has no match have a null class and drop out
                // whenever the filter is set.
                sqlSB.Append("WHERE b.branch_clsno LIKE @branch_clsno ");
            }

            return sqlSB.ToString();
        }

        protected override string GetSumSqlString()
        {
            // The total average is summed amount over summed count, not a mean of row averages: 2
            // flows for 100 and 1 flow for 20 give 120 / 3 = 40, not (50 + 20) / 2 = 35.
            return "SUM(pos_qty) AS pos_qty, SUM(pos_amt) AS pos_amt,\r\n" +
                "CASE WHEN SUM(pos_qty) <> 0 THEN SUM(pos_amt) / SUM(pos_qty) ELSE 0 END AS avg_price";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no, sale_man, oper_date";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> DBPAram = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // Each value is trimmed and given a trailing % so the LIKE tests match by prefix.
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                DBPAram.Add(new System.Data.SqlClient.SqlParameter("@sale_man", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }

            return DBPAram;
        }
    }
}
