/*
 * Configures a grouped variant of the store-by-item replenishment trace report. It derives from
 * BaseGroupReportAppService, returns RptReplenishTraceStoreBranchItemDTO rows and names item_no as
 * its group field and default sort. The same three sums are given twice: once as a SQL select list
 * and once as a dictionary of SumExpression keyed by column name. GetParams builds the same nine
 * optional filters as RptReplenishTraceStoreBranchItemAppService, with the same date widening and
 * prefix patterns.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货单跟踪统计—店—商品(合计，带子表合计数据)
    /// </summary>
    public partial class RptReplenishTraceStoreItemWithSubSumAppService : BaseGroupReportAppService<RptReplenishTraceStoreBranchItemDTO>
    {
        #region implement
        protected override string GetSumSqlString()
        {
            // Totals real_qty, stock_qty and y_stock_qty, each aliased to its own name to match
            // the DTO properties.
            return "SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty,SUM(y_stock_qty) AS y_stock_qty";
        }


        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Each key repeats a column alias from GetSumSqlString and a DTO property name; keep
            // the two methods in step when adding a summed column.
            return new Dictionary<string, SumExpression>()
            {
                { "real_qty",new SumExpression("SUM(real_qty)") },
                { "stock_qty",new SumExpression("SUM(stock_qty)") },
                { "y_stock_qty",new SumExpression("SUM(y_stock_qty)") }
            };
        }

        protected override List<string> GetGroupByFields()
        {
            // item_no is the only group field, the same field used as the default sort below.
            List<string> fields = new List<string>() { "item_no" };
            return fields;
        }

        /// <summary>
        /// 统计的排序
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // The list is empty, so no ordering fields are given for the grouped totals.
            List<string> fields = new List<string>() { };
            return fields;
        }


        /// <summary>
        /// Adds a parameter only when its key is present and its trimmed string is not empty,
        /// giving at most nine parameters.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate_ = conditions["beginDate"].ToObject<DateTime?>();

                // 1900-01-01 applies only if the token converts to a null DateTime.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate_ != null)
                {
                    beginDate = beginDate_.Value;
                }

                para.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate_ = conditions["endDate"].ToObject<DateTime?>();

                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//空的时候表示去到很大值

                if (endDate_ != null)
                {
                    //这里需要需要考虑结束时间等于系统时间的情况，如果结束时间是今天，就使用系统时间
                    if (DateTime.Compare(endDate_.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end date of today or later, together with a cut-off time, takes that
                        // time as the upper bound; a null time sends even today's date to the else
                        // branch.
                        endDate = time.Value;
                    }
                    else
                    {
                        //如果结束时间不为空，则需要在结束时间时分秒，变为23:59:59
                        endDate = endDate_.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                // For example, an end date at midnight becomes 23:59:59 that day; the offsets are
                // added to any time already present, so 08:30 becomes 08:29:59 of the next day.
                para.Add(new SqlParameter("@endDate", endDate));


            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed value plus %, so "S1" becomes "S1%"; the item, class, brand, supplier
                // and year filters below follow the same form.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@supcust", conditions["supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is passed exactly, without a wildcard.
                para.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Condition keys other than the nine handled above add nothing.
            return para;
        }

        protected override string GetDefaultSort()
        {
            // item_no is the default row order, matching the single group field.
            return "item_no";
        }
        #endregion

    }
}
