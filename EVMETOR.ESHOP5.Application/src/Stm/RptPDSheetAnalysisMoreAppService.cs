/*
 * Builds the SQL and parameters for a line-level report of stock-count rows whose balance_qty is
 * above zero, extending BaseReportAppService. GetSqlString joins the shared RptPDSheetAnalysisSql
 * pieces using only the shared line columns. It hands @beginDate and @endDate to Where, and
 * GetParams adds parameters with exactly those spellings along with the seven filter keys. No
 * summary aggregate is defined, and rows are read into RptPDSheetAnalysisMoreDTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisMoreAppService : BaseReportAppService<RptPDSheetAnalysisMoreDTO>
    {
        /// <summary>
        /// 已审核盘点单中盘盈（盈亏数大于 0）的盘点行（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A null grant is passed to Where for operator 1001, or for branch 0000 outside area
            // login. All other logins get their grant value from GetGrantBranch, called with its
            // final argument true.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The balance_qty > 0 condition keeps only overages. Unlike the shortage report, the
            // column list has no q.stock_qty. The seven filter keys are the ones GetParams binds.
            return "SELECT " + RptPDSheetAnalysisSql.LineColumns
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@beginDate", "@endDate", grant,
                    "branch_no", "sheet_no", "item_barcode", "color_id", "size_id", "year_no", "season_id")
                + " AND q.balance_qty > 0";
        }

        /// <summary>
        /// Returns an empty aggregate list, so this report supplies no summary expressions.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();


            // Both dates default to far-apart bounds that leave the range open when the caller
            // sends none.
            var begindate = new DateTime(1900, 1, 1, 0, 0, 0);
            var enddate = new DateTime(9999, 1, 1, 0, 0, 0);
            // Blank text, or a value that converts to a null date, keeps the default begin bound;
            // a parsed date is used as is, including its time part.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["beginDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    begindate = dt.Value;
                }
            }
            // Begin and end parameters are always added, whatever the conditions hold.
            ps.Add(new SqlParameter("@beginDate", begindate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var dt = conditions["endDate"].ToObject<DateTime?>();
                if (dt.HasValue)
                {
                    // An end date before today becomes that day at 23:59:59. An end date of today
                    // or later ends the range at the supplied time, or falls back to 23:59:59 when
                    // no time is given.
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
            ps.Add(new SqlParameter("@endDate", enddate));

            // Each optional filter is bound only if its key holds non-blank text. Branch, sheet,
            // barcode and year get a trailing % wildcard, while color, size and season are bound
            // trimmed but exact.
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
            return "item_no asc";
        }
    }

    /// <summary>
    /// Unlike the shortage DTO, this has no stock_qty property, matching the narrower column list.
    /// </summary>
    public class RptPDSheetAnalysisMoreDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店（仓库）编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店（仓库）名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 盘点明细编号
        /// </summary>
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
