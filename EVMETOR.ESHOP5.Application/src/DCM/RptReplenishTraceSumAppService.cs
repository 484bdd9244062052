/*
 * Supplies the summed columns, default sort and bound SQL parameters for the replenishment trace
 * summary report, whose rows are RptReplenishTraceSumDTO. Each method overrides a hook of
 * BaseReportAppService. GetParams turns the search conditions into parameters, adding one only
 * when its condition holds a non-blank value after trimming, and turns text filters into prefix
 * patterns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceSumAppService : BaseReportAppService<RptReplenishTraceSumDTO>
    {
        /// <summary>
        /// Comma-separated aggregate list; each alias matches a property name of
        /// RptReplenishTraceSumDTO, so renaming one side means renaming the other.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return $@"SUM(large_qty) AS large_qty,SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(stock_large_qty) AS stock_large_qty,SUM(stock_qty) AS stock_qty";
        }
        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are added only for conditions that are present and non-blank, so any SQL
            // clause that uses one must be added under the same test, or the query names a
            // parameter that was never declared.
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used when the text is non-blank but converts to a null date.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    beginTime = date.Value;
                }
                sqlParameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                // For an end date on or after today's date, with a time supplied, the bound
                // becomes that time. Otherwise it is the parsed value plus 23:59:59, so a past
                // date at 00:00:00 becomes 23:59:59 of that day and covers the whole day.
                if (date.HasValue)
                {
                    // 如果搜索的结束时间等于当前时间，则实用当前时间，为了防止出现 结束时间小于实际时间导致的无数据 的情况。
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        var date1 = date.Value.AddHours(23)
                                                .AddMinutes(59)
                                                .AddSeconds(59);
                        endTime = date1;
                    }
                }
                sqlParameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the value a prefix under LIKE, so an entered 01 matches 01,
                // 0101 and 01A; the same holds for every text filter below.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameters;
        }
    }
}
