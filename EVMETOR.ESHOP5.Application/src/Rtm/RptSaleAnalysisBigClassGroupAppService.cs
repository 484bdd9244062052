/*
 * Supplies the report-specific pieces for the store big-class sales analysis (销售分析表) to
 * BaseGroupReportAppService<RptSaleAnalysisClassDTO>. These are a summed SELECT list, a matching
 * column-to-SUM map, grouping and default sort on branch_clsno then branch_no, and SQL parameters
 * built from the request conditions. Each method builds a fresh result and keeps no shared state.
 * The SQL string and the dictionary name the same thirteen columns and must change together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析表(门店大类)-全部分页合计PS
    /// </summary>
    public partial class RptSaleAnalysisBigClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns a SELECT-list fragment, not a whole statement; each column is summed and aliased
        /// back to its own name, so aggregated rows keep the source column names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,
                    sum(not_tax_amt) as not_tax_amt,sum(tax_amt) as tax_amt,sum(chg_amt) as chg_amt,sum(real_amt) as  real_amt";
            return sumSql;
        }

        /// <summary>
        /// Keys match the aliases in GetSumSqlString, though in a different order; a measure added
        /// there needs an entry here too.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var sumDictionary = new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") },
                { "real_amt", new SumExpression("SUM(real_amt)") },
                { "not_tax_amt", new SumExpression("SUM(not_tax_amt)") },
                { "tax_amt", new SumExpression("SUM(tax_amt)") },
                { "chg_amt", new SumExpression("SUM(chg_amt)") }
            };
            return sumDictionary;
        }

        /// <summary>
        /// Rows are aggregated per branch class and then branch, the same order GetDefaultSort
        /// uses.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string> { "branch_clsno", "branch_no" };
        }

        /// <summary>
        /// No extra ordering columns; a new empty list is returned on each call.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> lstOrderBy = new List<string>();
            return lstOrderBy;
        }
        /// <summary>
        /// Adds a parameter only for a condition that is present and non-blank after trimming, so
        /// the list holds zero to six entries.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            var lstParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {//日期
                DateTime? begin_time = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback for a beginDate that is non-blank but converts to null; the parameter
                // is still added with this far-past value.
                DateTime b_time = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin_time != null)
                {
                    b_time = begin_time.Value;
                }
                lstParam.Add(new SqlParameter("@beginDate", b_time));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {//日期
                DateTime? end_time = conditions["endDate"].ToObject<DateTime?>();
                DateTime e_time = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end_time != null)
                {
                    // An end date of today or later, with a time passed in, cuts off at that time.
                    // Otherwise midnight is pushed to 23:59:59 of the same day, so the whole last
                    // day counts.
                    if (DateTime.Compare(end_time.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        e_time = time.Value;
                    else
                        e_time = end_time.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                lstParam.Add(new SqlParameter("@endDate", e_time));
            }
            // A trailing % lets a LIKE comparison match by prefix; e.g. " 01 " trims to "01" and
            // becomes "01%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Sent as @trade_type with no wildcard, unlike the code filters above.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@trade_type", (conditions["divOrganizationType"].ToObject<string>().Trim())));
            }

            return lstParam;
        }

        /// <summary>
        /// Branch class first, matching the order of GetGroupByFields.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }


    }
}
