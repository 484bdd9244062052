using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock adjustment detail report. It returns one row per sheet line, with totals for quantity
    /// and amount.
    /// </summary>
    public class RptStockAdjustQueryTopAppService : BaseReportAppService<RptStockAdjustQueryTopDTO>
    {
        protected override string GetSumSqlString()
        {
            // Only quantity and amount are totalled, and the aliases must match the row properties
            // real_qty and sub_amt.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Both date bounds are always present. The other filters are added only when non-blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();


            // When a date is missing or does not convert, these bounds admit every record from
            // 1900 through the start of 9999.
            var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    begindate = dt.Value;
                }
            }
            ps.Add(new SqlParameter("@beginDate", begindate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end day on or after today, with a query time supplied, stops at that
                    // time. This keeps the report consistent with the moment it was run.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        // A past end day becomes 23:59:59 of that day, so sheets made late on the
                        // last day are still included.
                        enddate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            ps.Add(new SqlParameter("@endDate", enddate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch, item, maker, reason, sheet, category, barcode and year are all prefix
                // matches built by appending %.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@order_man",
                    conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            // Reason code prefix. "0" would select every reason code starting with 0.
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@reason_no",
                    conditions["reason_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@sheet_no",
                    conditions["sheet_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno",
                    conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_barcode",
                    conditions["item_barcode"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));

            }
            // Season is an exact match, with no wildcard added.
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            }

            return ps;
        }
    }

    public class RptStockAdjustQueryTopDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品副编码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 计量单位编码
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 损益单编码
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 制单人名称
        /// </summary>
        public string order_name { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 参考进价
        /// </summary>
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string db_no { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Common.EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 有效期至
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Common.EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 促销属性编号1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 促销属性编号2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 促销属性编号3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 促销属性编号4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 促销属性编号5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 促销属性编号6
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色编码
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 尺码编码
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 年份编码
        /// </summary>
        public string year_no { get; set; }
        /// <summary>
        /// 季节编码
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
    }
}
