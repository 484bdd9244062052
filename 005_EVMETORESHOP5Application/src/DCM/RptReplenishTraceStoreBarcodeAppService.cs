namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Common;


    /// <summary>
    /// Per-store barcode quantity report. It supplies the totals, sort and parameters; the query
    /// text comes from the base report class.
    /// </summary>
    public class RptReplenishTraceStoreBarcodeAppService : BaseReportAppService<RptReplenishTraceStoreBarcodeDTO>
    {

        protected override string GetSumSqlString()
        {
            // Only the real and stock quantities are totalled, and each keeps its column name so
            // the totals row maps onto the DTO.
            return " SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// The default sort is by item number, unlike the branch reports, which sort by branch_no.
        /// </summary>
        protected override string GetDefaultSort()
        {
            //默认排序条件
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();
            // A blank or missing key means no parameter is created. The SQL clause must be added
            // under the same test.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    beginDate = beginTime.Value;
                result.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end of today or later with a given time is capped at that time. Earlier
                    // days are widened to 23:59:59.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)//今天
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Here a single branch_no filter is used as a prefix, rather than a from/to pair.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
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

            if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
            {
                // The supplier filter is also a prefix match.
                result.Add(new SqlParameter("@supcust", conditions["supcust"].ToObject<string>().Trim() + "%"));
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
                // The season is an exact match with no wildcard.
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return result;
        }

    }

    /// <summary>
    /// Row shape of the barcode report. The property names must match the SQL aliases.
    /// </summary>
    public class RptReplenishTraceStoreBarcodeDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string brand_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? stock_qty { get; set; }
        public string main_supcust { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public decimal? last_inprice { get; set; }
    }
}
