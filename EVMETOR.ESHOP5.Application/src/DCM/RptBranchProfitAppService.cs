/*
 * Supplies the transfer-specific pieces of a branch-to-branch profit report to the summarizing
 * base class it overrides: extra select columns for outgoing margin and margin rate, grouping by
 * four-character branch prefixes, a joined daily cost table with its join conditions, the summed
 * total columns, a default sort and SQL parameters built from the request filters. Margin for TO
 * lines is the transferred amount minus quantity times the sending branch's daily cost price on
 * the sheet's work date.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptBranchProfitAppService : RptTrySummarizeBaseAppService<RptBranchProfitDTO>
    {
        /// <summary>
        /// 调拨（TO/TI）按调出、调入分店汇总；调出毛利 = 调出金额 - 调出数量 × 调出店当日成本价（t_da_jxc_daysum）
        /// </summary>
        protected override string TrySelect
        {
            get
            {
                // Only TO lines feed margin and rate; other trans_no values add 0. The rate
                // divides the two TO sums and returns 0 when the TO amount is 0. Example: 10 units
                // at valid_price 5 with cost 3 give amount 50, margin 20 and rate 0.4.
                return TryBranchColumns + @"
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price - d.real_qty * c2.cost_price ELSE 0 END) AS mo_costprofit ,--调出毛利
        ( CASE SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price ELSE 0 END)
            WHEN 0 THEN 0
            ELSE SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price - d.real_qty * c2.cost_price ELSE 0 END)
                 / SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price ELSE 0 END)
          END ) AS mo_costrate ,--调出毛利率" + TrySumColumns;
            }
        }

        protected override string TryGroupBy
        {
            // Grouping on the first four characters rolls longer branch codes up into their
            // four-character parent, e.g. '000101' and '000102' both count under '0001'.
            get { return "LEFT(m.branch_no,4),LEFT(m.d_branch_no,4)"; }
        }

        protected override string TryTables
        {
            // The leading comma lets this follow another table in a comma-separated FROM list;
            // TryTablesWhere supplies the conditions that keep it from becoming a cross join.
            get { return ", t_da_jxc_daysum c2"; }
        }

        /// <summary>成本取调出店（TO 的 branch_no，TI 的 d_branch_no）单据日的日结成本价</summary>
        protected override string TryTablesWhere
        {
            get
            {
                // Style 121 cut to ten characters gives yyyy-mm-dd, the form matched against
                // oper_date; lines lacking a daily cost row for that item, day and branch drop out
                // of the join.
                return @" AND c2.item_no = d.item_no AND c2.oper_date = CONVERT(CHAR(10), m.work_date, 121)
                          AND c2.branch_no = ( CASE m.trans_no WHEN 'TO' THEN LEFT(m.branch_no, 4) ELSE LEFT(m.d_branch_no, 4) END )";
            }
        }

        protected override string GetSumSqlString()
        { 
            // Totals leave out mo_costrate because a ratio cannot be summed across rows.
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt,
                     SUM(mo_costprofit) AS mo_costprofit";

        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // ToObject<string>() on a JSON null returns null, so each guard trims with ?. and
            // treats a null value as an empty filter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A key whose text converts to no date still gets a parameter, set to this fixed
                // early default.
                DateTime startDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    startDate = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", startDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateObj = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //如果是当天，查询具体时间
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateObj = time.Value;
                    }
                    else
                    {
                        endDateObj = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDateObj));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns each text filter into a prefix pattern, e.g. '0001' becomes
                // '0001%'.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
 
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }
}
