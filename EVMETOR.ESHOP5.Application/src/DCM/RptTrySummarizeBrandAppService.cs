/*
 * Supplies the SQL fragments and parameters that RptTrySummarizeBaseAppService needs for a report
 * grouped by branch-code prefix, destination branch-code prefix and item brand. TrySelect and
 * TryGroupBy shape the row query. GetSumSqlString sums the measure columns under their own names.
 * GetDefaultSort names the fallback sort column. GetParams turns the request's condition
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
    public class RptTrySummarizeBrandAppService : RptTrySummarizeBaseAppService<RptTrySummarizeBrandDTO>
    {
        /// <summary>
        /// Puts the brand code and its name between the inherited TryBranchColumns and
        /// TrySumColumns fragments. The name comes from a correlated subquery on t_bd_item_brand,
        /// so a brand with no row there gets a NULL name and the row is still kept.
        /// </summary>
        protected override string TrySelect
        {
            get { return TryBranchColumns + @"
        i.item_brand AS item_brand ,--品牌
        item_brandname = ( SELECT item_brandname FROM t_bd_item_brand WHERE item_brand = i.item_brand) ," + TrySumColumns; }
        }

        /// <summary>
        /// Groups by the first four characters of each branch code, so branch codes 00010001 and
        /// 00010002 both fall into group 0001 and are summed together, then split by brand. Under
        /// SQL's GROUP BY rule, every non-aggregated expression in TrySelect must be matched here,
        /// as i.item_brand is.
        /// </summary>
        protected override string TryGroupBy
        {
            get { return "LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),i.item_brand"; }
        }

        protected override string GetSumSqlString()
        {
            // Each SUM keeps its column name as its alias, which matches the nullable decimal
            // properties of RptTrySummarizeBrandDTO.
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        
        /// <summary>
        /// Only conditions that are present and non-blank after trimming produce a parameter; a
        /// missing key or a whitespace-only value adds nothing. When time is given, it replaces the
        /// end-of-day bound for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken>  conditions,DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the fixed early bound built next is used, which
                // leaves the range open at the start.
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
                    // For an end date on or after today's date (local clock) with time supplied,
                    // time is the exact upper bound. Otherwise the bound is 23:59:59 on the end
                    // date, so an end date D gives D 23:59:59.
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
                // Each code is trimmed and given a trailing % wildcard. Under LIKE, the input " 12
                // " becomes "12%" and matches every code that starts with 12. The same rule
                // applies to each filter below.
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
