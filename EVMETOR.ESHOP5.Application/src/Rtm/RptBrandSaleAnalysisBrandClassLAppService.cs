/*
 * Supplies the totals, grouping, ordering and parameter pieces of a brand sales report grouped by
 * item_brand, with nine summed columns and no ratio. GetSumSqlString gives the totals as a select
 * list whose aliases match the DTO properties. GetParams turns each filled condition into a
 * SqlParameter, matching the brand code exactly or by prefix according to a system setting read on
 * each call.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptBrandSaleAnalysisBrandClassLAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassLDTO>
    {
        #region 自定义计算合计的SQL片段

        protected override string GetSumSqlString()
        {
            // Each total is a plain SUM under its own name, matching the DTO property names, so
            // the total row is simply the column sums of the grouped rows.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        #endregion


        /// <summary>
        /// Grouped by brand code only, even though the DTO also carries item class fields.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string> { "item_brand" };
        }

        /// <summary>
        /// Returns an empty list of ordering fields.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> strList = new List<string>();
            return strList;
        }

        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, JToken> conditions, Nullable<DateTime> time)
        {
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paras = new List<System.Data.SqlClient.SqlParameter>();
            // Conditions are trimmed before the emptiness test, so a whitespace-only value adds no
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> beginDateTemp = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDateTemp.HasValue)
                    beginDate = beginDateTemp.Value;

                paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> endDateTemp = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDateTemp.HasValue)
                {
                    // Example: an end day before today becomes 23:59:59 of that day; an end day of
                    // today or later becomes time when it is supplied, and otherwise also
                    // 23:59:59.
                    if (DateTime.Compare(endDateTemp.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDateTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch, item class, branch class and year filters get a trailing % for prefix
                // matching: " 01 " becomes "01%".
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Setting "1" (read with "0" as its second argument) keeps the brand code exact;
                // any other value adds % so the code matches as a prefix.
                string  type = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (type == "1")
                {
                    paras.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));

                }
                else
                {
                    paras.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is always passed trimmed, with no %.
                paras.Add(new System.Data.SqlClient.SqlParameter("@season_id",  conditions["season_id"].ToObject<string>().Trim()));
            }

            return paras;
        }



        protected override string GetDefaultSort()
        {
            // Sorting falls back to the grouping column.
            return "item_brand";
        }
    }
}
