/*
 * Supplies a shared report base with the totals expression and the default ordering for one
 * report, and declares the row type it returns. Both overrides return fixed text, and the aliases
 * in the totals expression are the same as the numeric property names on the row type.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Common;
    public partial class RptReplenishTraceShortAppService : BaseReportAppService<RptReplenishTraceShortDTO>
    {
        /// <summary>
        /// 获取合计列SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each aggregate is aliased back to its source column name, so a totals row has the
            // same column names as the detail rows. Only the six nullable decimal columns of the
            // DTO are summed; text columns such as names and codes are left out.
            return "SUM(real_qty) AS real_qty,SUM(order_qty) AS order_qty,SUM(num1) AS num1,SUM(ce_qty) AS ce_qty,SUM(refused_qty) AS refused_qty,SUM(stock_qty) AS stock_qty";
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The sort key is a bare column name, not an ORDER BY clause, and it must match a
            // column in the report's result set.
            return "branch_no";
        }

    }

    /// <summary>
    /// Each property is named after a result column, in the same snake_case spelling, rather than
    /// following C# naming.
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
        public string item_picture { get; set; }
        /// <summary>
        /// These six quantities are nullable, so a row can carry no value where the column is NULL.
        /// They are the same columns that GetSumSqlString aggregates.
        /// </summary>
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
