/*
 * Builds and runs the barcode-level sales and stock analysis report by calling
 * pr_rpt_sales_stock_anaylsis with the grouping argument 'barcode'. Query fetches one page of
 * detail rows through Entity Framework's SqlQuery, while CreateReportSum fetches a single totals
 * row through QuerySumData into a DataTable. Both paths get the same filter parameters from
 * GetParams and then append @grant_branch from GetGrantBranchString; Query also adds paging and
 * sort values. The last procedure argument is '0' for the detail call and '1' for the summary
 * call, and the summary call fixes paging to 0 and sort to empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalesAndStockAnalysisBarcodeAppService : BaseReportAppService<RptSalesAndStockAnalysisBarcodeDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every placeholder in this text needs a parameter with the same name. GetParams
            // supplies the filters, and Query adds @grant_branch, @bidx, @eidx, @sort and
            // @sort_mode. If a placeholder is added here without its parameter, SQL Server rejects
            // the call because the variable is undeclared.
            string strSql = @"exec pr_rpt_sales_stock_anaylsis 'barcode', @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @season_no, @year_no,
@branch_clsno, @launch_bdate, @launch_edate, @item_barcode, @size_id, @color_id,
@grant_branch, @bidx, @eidx, @sort, @sort_mode, '0'";
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // Same argument list as the detail call, except that paging and sort are literal zeros
            // and empty strings and the final flag is '1'. Only @grant_branch needs adding beyond
            // what GetParams supplies.
            string strSql = @"exec pr_rpt_sales_stock_anaylsis 'barcode', @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @season_no, @year_no,
@branch_clsno, @launch_bdate, @launch_edate, @item_barcode, @size_id, @color_id,
@grant_branch, 0, 0, '', '', '1'";
            return strSql;
        }

        /// <summary>
        /// No default sort is supplied. Query forwards its own sort value, or the empty string, to
        /// the procedure.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds the filter parameters shared by the detail and summary calls; the time argument
        /// is not read. Every value is sent as a varchar string. Text filters go through the fuzzy
        /// GetValue, so ' AB12 ' is sent as 'AB12%', while year and season are trimmed but get no
        /// wildcard.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // A missing or unparsable begin date keeps this far-past value instead of becoming
            // null.
            string beginDate = "1900-01-01";
            if (conditions.ContainsKey("beginDate"))
            {
                string _beginDate = GetValue(conditions, "beginDate", false);
                DateTime _result = DateTime.Today;
                // TryParse follows the current culture. On success the date is rewritten as
                // zero-padded year-month-day, which drops any time part. On failure the default
                // above is kept.
                if (DateTime.TryParse(_beginDate, out _result))
                {
                    beginDate = _result.ToString("yyyy-MM-dd");
                }
            }
            param.Add(new SqlParameter("@begin_date", System.Data.SqlDbType.VarChar) { Value = beginDate });
            // Same handling as the begin date, with a far-future default when the end date is
            // absent or unparsable.
            string endDate = "9999-01-01";
            if (conditions.ContainsKey("endDate"))
            {
                string _endDate = GetValue(conditions, "endDate", false);
                DateTime _result = DateTime.Today;
                if (DateTime.TryParse(_endDate, out _result))
                {
                    endDate = _result.ToString("yyyy-MM-dd");
                }
            }
            param.Add(new SqlParameter("@end_date", System.Data.SqlDbType.VarChar) { Value = endDate });
            // Launch dates default to the empty string rather than a boundary date, and this
            // variable is reused for the end bound.
            string beforeNewprodTime = string.Empty;
            if (conditions.ContainsKey("launch_bdate"))
            {
                string _launchBeginDate = GetValue(conditions, "launch_bdate", false);
                DateTime _result = DateTime.Today;
                if (DateTime.TryParse(_launchBeginDate, out _result))
                {
                    beforeNewprodTime = _result.ToString("yyyy-MM-dd");
                }
            }
            param.Add(new SqlParameter("@launch_bdate", System.Data.SqlDbType.VarChar) { Value = beforeNewprodTime });
            // Reset here so that a parsed launch begin date does not leak into @launch_edate when
            // launch_edate is absent or unparsable.
            beforeNewprodTime = string.Empty;
            if (conditions.ContainsKey("launch_edate"))
            {
                string _launchEndDate = GetValue(conditions, "launch_edate", false);
                DateTime _result = DateTime.Today;
                if (DateTime.TryParse(_launchEndDate, out _result))
                {
                    beforeNewprodTime = _result.ToString("yyyy-MM-dd");
                }
            }
            param.Add(new SqlParameter("@launch_edate", System.Data.SqlDbType.VarChar) { Value = beforeNewprodTime });
            param.Add(new SqlParameter("@branch_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "branch_no") });
            param.Add(new SqlParameter("@item_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_no") });
            param.Add(new SqlParameter("@item_brand", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_brand") });
            param.Add(new SqlParameter("@item_clsno", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_clsno") });
            param.Add(new SqlParameter("@supcust_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "supcust_no") });
            param.Add(new SqlParameter("@year_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "year_no", false) });
            // The request key season_id feeds @season_no, and branch_area feeds @branch_clsno, so
            // the key names and parameter names differ.
            param.Add(new SqlParameter("@season_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "season_id", false) });
            param.Add(new SqlParameter("@branch_clsno", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "branch_area") });
            param.Add(new SqlParameter("@item_barcode", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_barcode") });
            param.Add(new SqlParameter("@size_id", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "size_id") });
            param.Add(new SqlParameter("@color_id", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "color_id") });
            return param;
        }

        /// <summary>
        /// Shorthand for the fuzzy lookup used by the prefix-match filters.
        /// </summary>
        private string GetValue(Dictionary<string, JToken> conditions, string key)
        {
            return GetValue(conditions, key, true);
        }

        /// <summary>
        /// Returns the trimmed value, or the empty string when the key is absent. With isFuzzy set,
        /// a non-empty value gets a trailing "%". A JSON null in conditions is treated as the
        /// empty string.
        /// </summary>
        private string GetValue(Dictionary<string, JToken> conditions, string key, bool isFuzzy)
        {
            string value = string.Empty;
            if (conditions.ContainsKey(key))
            {
                value = (conditions[key].ToObject<string>() ?? string.Empty).Trim();
                if (isFuzzy && value.Length > 0)
                {
                    value = value + "%";
                }
            }
            return value;
        }

        /// <summary>
        /// Runs the summary call and copies only its first row into result.row. row_count becomes
        /// result.total. level is set to 0 after SyncPropertyValue, so any level value copied from
        /// the row does not remain. When the table is empty, total and row stay as the DTO was
        /// constructed, and result.time is still stamped.
        /// </summary>
        public override ReportSumDTO<RptSalesAndStockAnalysisBarcodeDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptSalesAndStockAnalysisBarcodeDTO> result = new ReportSumDTO<RptSalesAndStockAnalysisBarcodeDTO>();
            // The DataTable is disposed once its first row has been copied.
            using (var dt = QuerySumData(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo))
            {
                if (null != dt && dt.Rows.Count > 0)
                {
                    System.Data.DataRow row = dt.Rows[0];
                    result.total = SIConverter.TryInt(row["row_count"]);
                    SyncPropertyValue(result.row, row);
                    result.row.level = 0;
                }
            }
            result.time = DateTime.Now;
            return result;
        }

        /// <summary>
        /// Runs the summary call through plain ADO.NET on the context's connection, with a
        /// 360-second timeout because the whole range is aggregated in one call. The adapter opens
        /// and closes the connection itself, and the DbContext's connection object is left for
        /// the context to dispose.
        /// </summary>
        private System.Data.DataTable QuerySumData(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var sql = GetSumSqlString();
            List<SqlParameter> param = GetParams(conditions, null);
            // GetParams does not add @grant_branch, so both the summary path and the detail path
            // append it themselves.
            param.Add(new SqlParameter("@grant_branch", System.Data.SqlDbType.VarChar) { Value = GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });
            var conn = ((DbContext)Repository).Database.Connection as SqlConnection;
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = 360;
                    cmd.CommandText = sql;
                    cmd.Parameters.AddRange(param.ToArray());
                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        System.Data.DataTable dt = new System.Data.DataTable();
                        adapter.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Operator 1001 gets the empty string. For any other operator, a branch other than 0000,
        /// or branch 0000 with an area login, takes its list from GetGrantBranch, and the quoted
        /// '0' replaces a null or empty list. Branch 0000 without an area login gets the empty
        /// string. For example, branch 0000 with isAreaLogin false returns empty, while the same
        /// branch with isAreaLogin true goes to GetGrantBranch.
        /// </summary>
        private string GetGrantBranchString(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            if (currentOperId == "1001")
            {
                return string.Empty;
            }
            else
            {
                // This condition reduces to: the branch differs from 0000, or isAreaLogin is true.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    var grant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    if (string.IsNullOrEmpty(grant))
                    {
                        grant = "'0'";
                    }
                    return grant;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Fetches one page of detail rows. A null begin or end position becomes 0, a null sort
        /// becomes the empty string, and asc maps to 'asc' or 'desc'. SqlQuery maps result columns
        /// to DTO properties by name, and ToList is what runs the procedure.
        /// </summary>
        public override List<RptSalesAndStockAnalysisBarcodeDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            String sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> param = GetParams(conditions, null);
            param.Add(new SqlParameter("@grant_branch", System.Data.SqlDbType.VarChar) { Value = GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });
            param.Add(new SqlParameter("@bidx", beginPosition.HasValue ? beginPosition.Value : 0));
            param.Add(new SqlParameter("@eidx", endPosition.HasValue ? endPosition.Value : 0));
            param.Add(new SqlParameter("@sort", System.Data.SqlDbType.VarChar) { Value = sort ?? string.Empty });
            param.Add(new SqlParameter("@sort_mode", System.Data.SqlDbType.VarChar) { Value = asc ? "asc" : "desc" });
            var queryResult = ((DbContext)Repository).Database.SqlQuery<RptSalesAndStockAnalysisBarcodeDTO>(sql, param.ToArray());
            return queryResult.ToList();
        }
    }

    /// <summary>
    /// Detail row for the barcode report. It adds wh_no, wh_name and the nullable newprod_tiem to
    /// the inherited columns, each filled from the result column of the same name, so a null
    /// newprod_tiem column maps to null.
    /// </summary>
    public class RptSalesAndStockAnalysisBarcodeDTO : RptSalelessnessAnalysisBarcodeDTO
    {
        public string wh_no { get; set; }
        public string wh_name { get; set; }
        public DateTime? newprod_tiem { get; set; }
    }
}
