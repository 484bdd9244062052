/*
 * Fills in the per-sheet variant of the transfer summary report on top of
 * RptTrySummarizeBaseAppService. The overrides supply the SELECT list, the GROUP BY list, the SUM
 * expressions, the default sort column and a flag enabling trans_no filtering. GetParams turns the
 * request's condition dictionary into SqlParameter objects. Each supplied, non-blank condition
 * yields one parameter, and absent or blank conditions yield none.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeSheetAppService : RptTrySummarizeBaseAppService<RptTrySummarizeSheetDTO>
    {

        /// <summary>
        /// Joins the base branch columns, the sheet header columns and the base sum columns into
        /// one select list; the embedded comma after m.memo separates it from TrySumColumns.
        /// </summary>
        protected override string TrySelect
        {
            get { return TryBranchColumns + @"
        m.sheet_no , m.voucher_no , m.order_status , m.approve_flag , m.work_date , m.memo ," + TrySumColumns; }
        }

        /// <summary>
        /// Grouping uses only the first four characters of branch_no and d_branch_no, so branches
        /// sharing that prefix merge into one row (for example "0001A" and "0001B" both fall under
        /// "0001"). Every non-aggregated column in TrySelect must appear here, as SQL requires.
        /// </summary>
        protected override string TryGroupBy
        {
            get { return "LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),m.sheet_no,m.voucher_no,m.order_status,m.approve_flag,m.work_date,m.memo"; }
        }

        protected override bool FilterTransNo
        {
            get { return true; }
        }

        /// <summary>
        /// Sums the quantity and amount columns that RptTrySummarizeSheetDTO carries; there is no
        /// sale_total in this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// Names the result column, not the LEFT(...) expression, so sorting uses the branch_no
        /// alias.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// time is used only for an end date of today or later, where it replaces the end-of-day
        /// cutoff.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //define Params
            List<SqlParameter> paramList = new List<SqlParameter>();
            // A key holding only whitespace counts as absent; the value is parsed as a DateTime
            // only after this check.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound when the value does not convert to a date.
                DateTime d1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    d1 = (DateTime)date;
                }
                paramList.Add(new SqlParameter("@beginDate", d1));
            }
            // The fallback upper bound is 9999-01-01 when the value converts to null.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime d2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // For an end date of today or later with a supplied time, the bound is that
                    // time rather than the end of the day.
                    if(DateTime.Compare((DateTime)date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        d2 = (DateTime)time;
                    }
                    else
                    {
                        // Past end dates are widened to the last second of that day, so an end
                        // date D includes rows stamped up to D 23:59:59.
                        d2 = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", d2));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing %, the SQL wildcard, which matches by prefix
                // when the query compares this parameter with LIKE; d_branch_no and branch_clsno
                // below follow the same pattern.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Unlike the other text conditions, trans_no gets no wildcard, so its value is
                // passed as typed after trimming.
                paramList.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Hyphens are stripped before the wildcard is added, so "AB-12" becomes "AB12%";
                // input without a hyphen just gets the % appended.
                if (conditions["sheet_no"].ToObject<string>().Trim().Contains('-'))
                {
                    string sheet_no = conditions["sheet_no"].ToObject<string>().Trim().Replace("-", "");
                    paramList.Add(new SqlParameter("@sheet_no", sheet_no + "%"));
                }else
                {
                    paramList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
                }   
            }
            // The item number, class and brand conditions use the same trim-and-prefix rule as the
            // branch conditions.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }
    }
}
