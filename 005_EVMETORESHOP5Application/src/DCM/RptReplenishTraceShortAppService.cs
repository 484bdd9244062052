namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Common;
    /// <summary>
    /// Report service for the replenishment shortfall report. It supplies only the totals, the
    /// default sort and the parameters; the query text is built by the base report class.
    /// </summary>
    public class RptReplenishTraceShortAppService : BaseReportAppService<RptReplenishTraceShortDTO>
    {
        /// <summary>
        /// 获取合计列SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each aggregate is aliased back to its own column name, so the totals row fills the
            // same DTO properties as the detail rows. Add any new quantity column here under its
            // own name too.
            return "SUM(real_qty) AS real_qty,SUM(order_qty) AS order_qty,SUM(num1) AS num1,SUM(ce_qty) AS ce_qty,SUM(refused_qty) AS refused_qty,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取传入的参数化集合
        /// </summary>
        /// <param name="conditions">参数条件</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its condition key is present and non-blank after
            // trimming. The SQL must add the matching clause under the same test, or the query
            // will hold a parameter that was never declared.
            List<SqlParameter> result = new List<SqlParameter>();
            // ToObject<string>() on a JSON null gives null, and Trim() would then throw. The key
            // must therefore hold a string or a value that converts to one.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not convert to a date, the value becomes null and the filter
                // falls back to 1900-01-01, so the lower bound has no effect.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    beginDate = beginTime.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // If an end date does not convert, the bound falls back to 9999-01-01, which
                // leaves the range open at the top.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end date of today or later is capped at the caller's time when one is
                    // given. For example, an end of today with time 14:30 gives a bound of today
                    // at 14:30, not 23:59:59.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)//今天
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Earlier days are widened to the last second of that day, so that "<=
                        // @endDate" keeps rows from later in the day. For example, 2-Mar becomes
                        // 2-Mar 23:59:59. Any fraction of a second after :59 is still left out.
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // A "%" is appended so the value matches as a LIKE prefix. For example, "01"
                // matches every branch number that begins with "01".
                result.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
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
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The season is an exact match, so no wildcard is added, unlike the prefix filters
                // above.
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return result;
        }
    }

    /// <summary>
    /// Row and totals shape of the shortfall report. The property names must match the SQL column
    /// aliases, including the aliases used by the totals.
    /// </summary>
    public class RptReplenishTraceShortDTO :  BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string dbranch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? num1 { get; set; }
        public decimal? ce_qty { get; set; }
        public decimal? refused_qty { get; set; }
        public decimal? stock_qty { get; set; }
        public string item_stock { get; set; }
        public string item_sup_flag { get; set; }

        public string item_clsno { get; set; }
        public string clsName { get; set; }
        public string item_brand { get; set; }
        public string brandName { get; set; }

        public decimal? sale_price { get; set; }
        public string item_size { get; set; }

        public string unit_no { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }

        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }

        public string season_name { get; set; }
    }
}
