/*
 * Supplies the summed quantity columns, the SQL parameters built from the search form, and the
 * default sort for the replenishment trace document report on BaseReportAppService. GetParams
 * turns the conditions dictionary into SqlParameters. It adds one parameter only for each key that
 * is present with a non-blank value, so the list length varies with the filters set. Date
 * conditions become bounds of an operation-date range, and code conditions become LIKE patterns.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补件追踪(单据)报表服务
    /// </summary>
    public partial class RptReplenishTraceDOAppService : BaseReportAppService<RptReplenishTraceDODTO>
    {
        /// <summary>
        /// 查询时求和字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only the two quantity columns are totalled, each under its own name.
            return "SUM(qs_qty) AS qs_qty,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// 页面搜索框参数
        /// </summary>
        /// <param name="conditions">搜索的字段</param>
        /// <param name="time">修改日期</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // An empty conditions dictionary yields an empty parameter list.
            List<SqlParameter> listParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // The early fallback start applies only when the value is non-blank but converts
                // to no date.
                DateTime date_start = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    date_start = beginDate.Value;
                }
                listParam.Add(new SqlParameter("@oper_date_start", date_start));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The far-future fallback end likewise applies only when the value converts to no
                // date.
                DateTime date_end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, when a time is supplied, is capped at that
                    // time instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        date_end = time.Value;
                    }
                    else
                    {
                        // Earlier end dates, or a missing time, are extended to the day's last
                        // second; for example, an end date at midnight becomes 23:59:59 on that
                        // same day.
                        date_end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                listParam.Add(new SqlParameter("@oper_date_end", date_end));
            }
            //调出机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, so "01" becomes "01%" and matches
                // every branch code starting with 01.
                listParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Wrapping the value in % on both sides matches the item number anywhere within
                // the code.
                listParam.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类型
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class code is matched as a prefix, in the same way as the branch code.
                listParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return listParam;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch code when no sort is requested.
            return "branch_no";
        }
    }
}
