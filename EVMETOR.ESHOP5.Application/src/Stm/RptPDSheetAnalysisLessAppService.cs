/*
 * Builds the SQL and parameters for a line-level report of stock-count rows whose balance_qty is
 * below zero, extending BaseReportAppService. GetSqlString assembles the statement from the shared
 * RptPDSheetAnalysisSql pieces and adds q.stock_qty to the line columns. It passes @begindate and
 * @enddate to Where, and GetParams binds parameters under exactly those names plus the seven
 * filter keys. The summary row totals stock_qty, and rows are read into RptPDSheetAnalysisLessDTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisLessAppService : BaseReportAppService<RptPDSheetAnalysisLessDTO>
    {
        /// <summary>
        /// 已审核盘点单中盘亏（盈亏数小于 0）的盘点行及其账存（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Operator 1001, or branch 0000 when not logged in by area, gets a null grant and
            // skips GetGrantBranch. Every other login passes its operator, branch and area to
            // GetGrantBranch, and the result goes to Where.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The seven keys named here are the same ones for which GetParams adds parameters. The
            // trailing balance_qty < 0 condition keeps only shortages, so a line with zero balance
            // appears neither here nor in the balance_qty > 0 report.
            return "SELECT " + RptPDSheetAnalysisSql.LineColumns + ", q.stock_qty"
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant,
                    "branch_no", "sheet_no", "item_barcode", "color_id", "size_id", "year_no", "season_id")
                + " AND q.balance_qty < 0";
        }

        /// <summary>
        /// Totals only stock_qty, the one column this report selects beyond the shared line
        /// columns.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();


            // Without a usable beginDate or endDate, these far-apart defaults are bound, so the
            // date range does not narrow the result.
            var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A key that is present but blank after trimming, or a value that converts to a null
            // date, leaves the default in place.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    begindate = dt.Value;
                }
            }
            ps.Add(new SqlParameter("@begindate", begindate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one, so the range stops at that moment. Any earlier date, or a missing time,
                    // is stretched to 23:59:59 of that day so the whole day is included.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        enddate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            ps.Add(new SqlParameter("@enddate", enddate));

            // Branch, sheet, barcode and year values are trimmed and get a trailing %, the SQL
            // wildcard; color, size and season values are only trimmed. A parameter is added only
            // when its key holds non-blank text.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@sheet_no",
                    conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_barcode",
                    conditions["item_barcode"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));

            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));

            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));

            }
            return ps;
        }



        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }

    /// <summary>
    /// Includes stock_qty, matching the extra column that this report selects and totals.
    /// </summary>
    public class RptPDSheetAnalysisLessDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店（仓库）编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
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
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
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

        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
    }
}
