/*
 * Runs the class-grouped sales and stock analysis report by calling the stored procedure
 * pr_rpt_sales_stock_anaylsis in 'cls' mode, once for a page of rows and once for a summary row.
 * Query and CreateReportSum both build the shared filter parameters through GetParams, which turns
 * the JSON condition dictionary into VarChar parameters using the GetValue helpers. Each then adds
 * @grant_branch from GetGrantBranchString. Query adds paging and sort values and lets Entity
 * Framework map the rows onto RptSalesAndStockAnalysisClassDTO, while the sum path fills a
 * DataTable through ADO.NET and reads its first row.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 类型统计门店销售库存分析表AppService
    /// </summary>
    public class RptSalesAndStockAnalysisClassAppService : BaseReportAppService<RptSalesAndStockAnalysisClassDTO>
    {

        /// <summary>
        /// 创建报表查询的SQLString
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The procedure arguments are positional, so this list must keep the same order as the
            // sum statement apart from the paging and sort slots and the final flag, which is '0'
            // here. The three empty literals always pass empty strings, and every @ placeholder
            // must be supplied: GetParams covers the filters and Query adds @grant_branch, @bidx,
            // @eidx, @sort and @sort_mode.
            string uql = @"exec pr_rpt_sales_stock_anaylsis 'cls', @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @season_no, @year_no,
@branch_clsno, @launch_bdate, @launch_edate, '', '', '',
@grant_branch, @bidx, @eidx, @sort, @sort_mode, '0'";
            return uql;
        }

        /// <summary>
        /// 创建报表求合计的SQLString
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Paging and sort arguments are fixed literals (0, 0, '', '') and the final flag is
            // '1', so QuerySumData only needs GetParams plus @grant_branch.
            string uql = @"exec pr_rpt_sales_stock_anaylsis 'cls', @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @season_no, @year_no,
@branch_clsno, @launch_bdate, @launch_edate, '', '', '',
@grant_branch, 0, 0, '', '', '1'";
            return uql;
        }

        protected override string GetDefaultSort()
        {
            // An empty default sort leaves ordering to whatever Query passes, or to the procedure
            // when sort is null.
            return string.Empty;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            // A missing key or text that DateTime.TryParse rejects keeps the far-past default. A
            // parsed value is re-serialised as yyyy-MM-dd text because the parameter is VarChar
            // rather than a date type.
            string beginDate = "1900-01-01";
            if (conditions.ContainsKey("beginDate"))
            {
                string sBeginDate = GetValue(conditions, "beginDate", false);
                DateTime dBegindate = DateTime.Today;
                if (DateTime.TryParse(sBeginDate, out dBegindate))
                {
                    beginDate = dBegindate.ToString("yyyy-MM-dd");
                }
            }
            ps.Add(new SqlParameter("@begin_date", SqlDbType.VarChar) { Value = beginDate });

            // The end date falls back to a far-future default in the same way, so an open range
            // covers all dates.
            string endDate = "9999-01-01";
            if (conditions.ContainsKey("endDate"))
            {
                string sendDate = GetValue(conditions, "endDate", false);
                DateTime dendDate = DateTime.Today;
                if (DateTime.TryParse(sendDate, out dendDate))
                {
                    endDate = dendDate.ToString("yyyy-MM-dd");
                }
            }
            ps.Add(new SqlParameter("@end_date", SqlDbType.VarChar) { Value = endDate });

            // Launch dates default to an empty string instead of a sentinel date, so an absent or
            // unparseable launch bound reaches the procedure as empty text.
            string launchBdate = string.Empty;
            if (conditions.ContainsKey("launch_bdate"))
            {
                string sBeginDate = GetValue(conditions, "launch_bdate", false);
                DateTime dBegindate = DateTime.Today;
                if (DateTime.TryParse(sBeginDate, out dBegindate))
                {
                    launchBdate = dBegindate.ToString("yyyy-MM-dd");
                }
            }
            ps.Add(new SqlParameter("@launch_bdate", SqlDbType.VarChar) { Value = launchBdate });

            string launchEdate = string.Empty;
            if (conditions.ContainsKey("launch_edate"))
            {
                string sendDate = GetValue(conditions, "launch_edate", false);
                DateTime dendDate = DateTime.Today;
                if (DateTime.TryParse(sendDate, out dendDate))
                {
                    launchEdate = dendDate.ToString("yyyy-MM-dd");
                }
            }
            ps.Add(new SqlParameter("@launch_edate", SqlDbType.VarChar) { Value = launchEdate });

            // These single-argument GetValue calls are fuzzy: a non-empty value gets a trailing
            // percent sign, so " A01 " becomes "A01%", while an absent or blank key stays empty.
            ps.Add(new SqlParameter("@branch_no", SqlDbType.VarChar) { Value = GetValue(conditions, "branch_no") });
            ps.Add(new SqlParameter("@item_no", SqlDbType.VarChar) { Value = GetValue(conditions, "item_no") });
            ps.Add(new SqlParameter("@item_brand", SqlDbType.VarChar) { Value = GetValue(conditions, "item_brand") });
            ps.Add(new SqlParameter("@item_clsno", SqlDbType.VarChar) { Value = GetValue(conditions, "item_clsno") });
            ps.Add(new SqlParameter("@supcust_no", SqlDbType.VarChar) { Value = GetValue(conditions, "supcust_no") });
            // Year and season are passed exactly, without the percent suffix. The season parameter
            // is read from the "season_id" key, not "season_no".
            ps.Add(new SqlParameter("@year_no", SqlDbType.VarChar) { Value = GetValue(conditions, "year_no", false) });//年份
            ps.Add(new SqlParameter("@season_no", SqlDbType.VarChar) { Value = GetValue(conditions, "season_id", false) });//季节
            // The branch class filter comes from the "branch_area" key and is fuzzy like the other
            // filters above.
            ps.Add(new SqlParameter("@branch_clsno", SqlDbType.VarChar) { Value = GetValue(conditions, "branch_area") });
            return ps;
        }

        private string GetValue(Dictionary<string, JToken> conditions, string key)
        {
            // Defaults to fuzzy matching, which adds the trailing "%".
            return GetValue(conditions, key, true);
        }

        private string GetValue(Dictionary<string, JToken> conditions, string key, bool isFuzzy)
        {
            string value = string.Empty;
            if (conditions.ContainsKey(key))
            {
                // A token whose string value is null becomes an empty string, and surrounding
                // whitespace is removed before any suffix is added.
                value = (conditions[key].ToObject<string>() ?? string.Empty).Trim();

                // The suffix is only added to non-empty values, so an empty filter is never turned
                // into a lone "%".
                if (isFuzzy && value.Length > 0)
                {
                    value += "%";
                }
            }
            return value;
        }

        /// <summary>
        /// 创建合计
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>合计</returns>
        public override ReportSumDTO<RptSalesAndStockAnalysisClassDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptSalesAndStockAnalysisClassDTO> result = new ReportSumDTO<RptSalesAndStockAnalysisClassDTO>();

            // The DataTable is disposed after its first row has been copied into the result.
            using (DataTable dt = QuerySumData(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];

                    // Reads the total count from the first row's "row_count" column. When the
                    // table has no rows, total and row keep their default values.
                    result.total = SIConverter.TryInt(dr["row_count"]);

                    SyncPropertyValue(result.row, dr);

                    // 后端在合计行添加节点表示不要显示展开／收缩按钮
                    result.row.level = 0;
                }
            }

            // The timestamp is set even when no summary row came back.
            result.time = DateTime.Now;

            return result;
        }

        private DataTable QuerySumData(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            string uql = GetSumSqlString();
            List<SqlParameter> ps = GetParams(conditions, null);

            // GetParams does not include @grant_branch, so both this method and Query must add it
            // before execution.
            ps.Add(new SqlParameter("@grant_branch", SqlDbType.VarChar) { Value = GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });

            // Uses the raw connection from the EF context, which must be a SqlConnection.
            // SqlDataAdapter.Fill opens a closed connection and closes it again afterwards.
            SqlConnection conn = Repository.Database.Connection as SqlConnection;
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // Raises the command timeout to 360 seconds for the aggregate call.
                cmd.CommandTimeout = 360;
                cmd.CommandText = uql;
                cmd.Parameters.AddRange(ps.ToArray());
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);

                    return dt;
                }
            }
        }

        private string GetGrantBranchString(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Operator "1001" receives an empty branch restriction without any further checks.
            if (currentOperId == "1001")
                return string.Empty;

            // This condition is equivalent to: branch is not "0000", or the user is an area login.
            // Only a "0000" non-area login skips the lookup.
            if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin == true))
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

                // When the lookup returns nothing, a restricted operator gets "'0'" instead of the
                // empty value that the unrestricted paths send.
                if (String.IsNullOrEmpty(grantBranch))
                    grantBranch = "'0'";

                return grantBranch;
            }

            return string.Empty;
        }

        public override List<RptSalesAndStockAnalysisClassDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string uql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> ps = GetParams(conditions, null);

            ps.Add(new SqlParameter("@grant_branch", SqlDbType.VarChar) { Value = GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });
            // A null begin or end position is sent as 0. These parameters are typed from the int
            // value, not declared as VarChar.
            ps.Add(new SqlParameter("@bidx", beginPosition.HasValue ? beginPosition.Value : 0));
            ps.Add(new SqlParameter("@eidx", endPosition.HasValue ? endPosition.Value : 0));
            ps.Add(new SqlParameter("@sort", SqlDbType.VarChar) { Value = sort ?? string.Empty });
            ps.Add(new SqlParameter("@sort_mode", SqlDbType.VarChar) { Value = asc ? "asc" : "desc" });

            // SqlQuery maps result columns to DTO properties by name. ToList executes the
            // procedure and materialises all returned rows.
            DbRawSqlQuery<RptSalesAndStockAnalysisClassDTO> query = Repository.Database.SqlQuery<RptSalesAndStockAnalysisClassDTO>(uql, ps.ToArray());

            return query.ToList();
        }
    }
}
