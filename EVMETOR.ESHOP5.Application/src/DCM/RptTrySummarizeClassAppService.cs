/*
 * Supplies the SQL fragments and parameters that RptTrySummarizeBaseAppService needs for a report
 * grouped by branch-code prefix, destination branch-code prefix and item class. TrySelect and
 * TryGroupBy define the row query. GetSumSqlString sums each measure under its own name.
 * GetDefaultSort gives the fallback sort column. GetParams turns the request's condition
 * dictionary into SqlParameters.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeClassAppService : RptTrySummarizeBaseAppService<RptTrySummarizeClassDTO>
    {
        /// <summary>
        /// Inserts the class code and its name between the inherited TryBranchColumns and
        /// TrySumColumns. The name comes from a correlated subquery on t_bd_item_cls, so a class
        /// code with no row there gives a NULL name while the row stays.
        /// </summary>
        protected override string TrySelect
        {
            get { return TryBranchColumns + @"
        i.item_clsno AS item_clsno ,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname ," + TrySumColumns; }
        }

        /// <summary>
        /// Groups by the first four characters of both branch codes, then by class code. For
        /// example, branch codes 00010001 and 00010002 both become 0001 and are summed together.
        /// Under SQL's GROUP BY rule, every non-aggregated expression in TrySelect must appear
        /// here, as i.item_clsno does.
        /// </summary>
        protected override string TryGroupBy
        {
            get { return "LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),i.item_clsno"; }
        }

        protected override string GetSumSqlString()
        {
            // Aliases repeat the column names so the totals line up with the nullable decimal
            // properties of RptTrySummarizeClassDTO.
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        
        /// <summary>
        /// A condition adds a parameter only when its key exists and its trimmed string is
        /// non-empty; anything missing or blank adds none. The optional time argument replaces the
        /// end-of-day bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken>  conditions,DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the fixed early bound that follows is used
                // instead, so the range stays open at the start.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTemp = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateTemp = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDateTemp));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTemp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is on or after today's date (local clock) and time was
                    // passed, time is the upper bound. Otherwise the bound becomes 23:59:59 on the
                    // end date, so end date D yields D 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTemp = time.Value;
                    }
                    else
                    {
                        endDateTemp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDateTemp));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Codes are trimmed and given a trailing % wildcard. Used with LIKE, "A01 "
                // becomes "A01%" and matches every code that begins with A01. The filters below
                // follow the same rule.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }
}
