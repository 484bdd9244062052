/*
 * Produces the brand-level sales and stock analysis report from pr_rpt_sales_stock_anaylsis called
 * with 'brand'. GetParams builds the shared filters. Query adds @grant_branch plus paging and
 * sort, then maps a page of rows into RptSalesAndStockAnalysisBrandDTO, while CreateReportSum runs
 * the summary form through QuerySumData and reads one totals row. Barcode, size and color are
 * passed as literal empty strings, so no filter for them is read from the conditions. The final
 * argument separates the detail call ('0') from the summary call ('1').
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
    public class RptSalesAndStockAnalysisBrandAppService : BaseReportAppService<RptSalesAndStockAnalysisBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The three empty literals after @launch_edate fill the barcode, size and color
            // positions, which this report does not filter on. The detail form keeps @bidx, @eidx,
            // @sort and @sort_mode as parameters for Query to supply.
            string strSql = @"exec pr_rpt_sales_stock_anaylsis 'brand', @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @season_no, @year_no,
@branch_clsno, @launch_bdate, @launch_edate, '', '', '',
@grant_branch, @bidx, @eidx, @sort, @sort_mode, '0'";
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // The summary call passes 'brand' as the grouping argument, so the totals
            // come from the same grouping as the detail rows.
            string strSql = @"exec pr_rpt_sales_stock_anaylsis 'brand', @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @season_no, @year_no,
@branch_clsno, @launch_bdate, @launch_edate, '', '', '',
@grant_branch, 0, 0, '', '', '1'";
            return strSql;
        }

        /// <summary>
        /// The default sort is empty; the sort passed to Query is what reaches the procedure.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // An absent or unparsable begin date keeps this default instead of becoming null.
            string beginDate = "1900-01-01";
            if (conditions.ContainsKey("beginDate"))
            {
                string _beginDate = GetValue(conditions, "beginDate", false);
                DateTime _result = DateTime.Today;
                // Parsing follows the current culture. A parsed value is re-emitted as yyyy-MM-dd,
                // which drops any time of day.
                if (DateTime.TryParse(_beginDate, out _result))
                {
                    beginDate = _result.ToString("yyyy-MM-dd");
                }
            }
            param.Add(new SqlParameter("@begin_date", System.Data.SqlDbType.VarChar) { Value = beginDate });
            // The end date mirrors the begin date but defaults to a far-future bound.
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
            // Launch bounds default to empty strings, not boundary dates.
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
            // Cleared before reuse, so a missing or unparsed launch_edate is sent empty instead of
            // repeating the launch begin date.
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
            // Year and season are matched exactly, with no trailing %. Season comes from the
            // season_id key, and the area filter below comes from branch_area.
            param.Add(new SqlParameter("@year_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "year_no", false) });
            param.Add(new SqlParameter("@season_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "season_id", false) });
            param.Add(new SqlParameter("@branch_clsno", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "branch_area") });
            return param;
        }

        /// <summary>
        /// Fuzzy shorthand: a non-empty value gains a trailing %, so 'B7' is sent as 'B7%'.
        /// </summary>
        private string GetValue(Dictionary<string, JToken> conditions, string key)
        {
            return GetValue(conditions, key, true);
        }

        /// <summary>
        /// Returns the trimmed value, or the empty string when the key is absent, with "%" appended
        /// in fuzzy mode. A JSON null is treated as the empty string.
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
        /// Reads only the first row of the summary result. row_count goes to result.total, and
        /// SyncPropertyValue copies the rest into result.row, after which level is forced to 0. An
        /// empty result leaves total and row untouched, but result.time is set either way.
        /// </summary>
        public override ReportSumDTO<RptSalesAndStockAnalysisBrandDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptSalesAndStockAnalysisBrandDTO> result = new ReportSumDTO<RptSalesAndStockAnalysisBrandDTO>();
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
        /// Summary query over plain ADO.NET with a 360-second timeout. The DbContext's own
        /// connection is used and left undisposed.
        /// </summary>
        private System.Data.DataTable QuerySumData(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var sql = GetSumSqlString();
            List<SqlParameter> param = GetParams(conditions, null);
            // @grant_branch is appended here and in Query because GetParams does not add it.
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
        /// Operator 1001, and branch 0000 without an area login, get the empty string. Every other
        /// case asks GetGrantBranch for a list and substitutes the quoted '0' when the list comes
        /// back null or empty. For instance, branch 0102 always goes to GetGrantBranch, whatever
        /// isAreaLogin is.
        /// </summary>
        private string GetGrantBranchString(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            if (currentOperId == "1001")
            {
                return string.Empty;
            }
            else
            {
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
        /// Returns one page of brand rows. Positions default to 0 when null, sort defaults to the
        /// empty string, and the direction flag becomes 'asc' or 'desc'. The query is deferred
        /// until ToList, which executes the procedure and binds columns to properties by name.
        /// </summary>
        public override List<RptSalesAndStockAnalysisBrandDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            String sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> param = GetParams(conditions, null);
            param.Add(new SqlParameter("@grant_branch", System.Data.SqlDbType.VarChar) { Value = GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });
            param.Add(new SqlParameter("@bidx", beginPosition.HasValue ? beginPosition.Value : 0));
            param.Add(new SqlParameter("@eidx", endPosition.HasValue ? endPosition.Value : 0));
            param.Add(new SqlParameter("@sort", System.Data.SqlDbType.VarChar) { Value = sort ?? string.Empty });
            param.Add(new SqlParameter("@sort_mode", System.Data.SqlDbType.VarChar) { Value = asc ? "asc" : "desc" });
            var queryResult = ((DbContext)Repository).Database.SqlQuery<RptSalesAndStockAnalysisBrandDTO>(sql, param.ToArray());
            return queryResult.ToList();
        }
    }

    /// <summary>
    /// Brand row type: wh_no and wh_name are added on top of the inherited columns and are filled
    /// from result columns of the same name.
    /// </summary>
    public class RptSalesAndStockAnalysisBrandDTO : RptSalelessnessAnalysisBrandDTO
    {
        public string wh_no { get; set; }
        public string wh_name { get; set; }
    }
}
