using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Transfer summary grouped by item. Unlike the branch, brand and class reports, it also totals
    /// sale_total.
    /// </summary>
    public class RptTrySummarizeItemAppService : BaseReportAppService<RptTrySummarizeItemDTO>
    {
        /// <summary>
        /// sale_total is summed alongside the transfer columns, so the item DTO must expose a
        /// matching property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_total) AS sale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// The default sort is by item code, not by branch as in the other summaries.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
        
        /// <summary>
        /// Criteria that are missing or blank after trimming add no parameter and leave that filter
        /// open.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken>  conditions,DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that is not a date throws here.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A null begin date falls back to 1900-01-01, which in effect means no lower
                // bound.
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
                // A null end date falls back to 9999-01-01, which in effect means no upper bound.
                DateTime endDateTemp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, together with a cut-off time, caps the range
                    // at that time instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTemp = time.Value;
                    }
                    else
                    {
                        // Inclusive end of the chosen day: midnight becomes 23:59:59 of that day.
                        endDateTemp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDateTemp));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // % is appended so each code acts as a prefix. For example, "A1" matches A1, A10
                // and A1B.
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
