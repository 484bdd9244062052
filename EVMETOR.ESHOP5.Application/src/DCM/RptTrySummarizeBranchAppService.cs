/*
 * Supplies the branch-level variant of the shared transfer summary report. The select list and
 * grouping come from properties that RptTrySummarizeBaseAppService reads, so this class only
 * chooses columns, grouping and totals. Rows are grouped by the first four characters of the
 * sending and receiving branch numbers. GetParams turns the filter dictionary into SqlParameters,
 * widening the date range to whole days and using the passed time as the cutoff for ranges that
 * reach today.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM {
    /// <summary>
    /// Produces RptTrySummarizeBranchDTO rows through the base summarize service.
    /// </summary>
    public class RptTrySummarizeBranchAppService : RptTrySummarizeBaseAppService<RptTrySummarizeBranchDTO> {
        /// <summary>
        /// Combines the base class's branch columns with its sum columns.
        /// </summary>
        protected override string TrySelect
        {
            get { return TryBranchColumns + TrySumColumns; }
        }

        /// <summary>
        /// Grouping on LEFT(...,4) merges branch numbers sharing a prefix, e.g. "000102" and
        /// "000199" both fall into "0001".
        /// </summary>
        protected override string TryGroupBy
        {
            get { return "LEFT(m.branch_no,4),LEFT(m.d_branch_no,4)"; }
        }

        /// <summary>
        /// Totals the outgoing and incoming quantities and amounts, their untaxed amounts and the
        /// tax amount by their result aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort() {
            return "branch_no";
        }

        /// <summary>
        /// Every filter is added only when its key exists and its trimmed value is non-empty.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            var result = new List<SqlParameter>();
            if(conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A far-past fallback is used when the value parses to null.
                DateTime dt = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate != null)
                {
                    dt = Convert.ToDateTime(beginDate);
                }
                result.Add(new SqlParameter("@beginDate", dt));
            }
            if(conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A far-future fallback is used when the value parses to null.
                DateTime dt = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate != null) {
                    // When the end date is today or later and a time was passed, that exact time
                    // becomes the upper bound instead of the end of the day.
                    if (DateTime.Compare(Convert.ToDateTime(endDate), DateTime.Now.Date) >= 0 && time != null) {
                        dt = Convert.ToDateTime(time);
                    } else {
                        // Otherwise the bound is the end date at 23:59:59, so records from the
                        // whole last day are included.
                        dt = Convert.ToDateTime(endDate);
                        dt = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", dt));
            }
            // Branch, class, sheet, item and brand filters get a trailing "%" and act as prefix
            // patterns.
            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }
    }
}
