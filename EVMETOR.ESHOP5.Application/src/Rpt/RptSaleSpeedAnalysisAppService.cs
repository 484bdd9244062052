/*
 * Two report services feed a sales speed report, and both use one row type. The first service
 * supplies aggregate column expressions, a default sort and SQL parameters built from filter
 * conditions, and leaves query construction to its base class. The second runs the stored
 * procedure pr_sale_speed for both the page of rows and the totals row. Its GetParams turns the
 * conditions into the procedure's ten filter parameters, and Query and QuerySumData add the
 * operator, branch-grant, paging and sort parameters before executing. The two procedure calls
 * differ only in their paging and sort arguments and their trailing flag: '0' for a row page, '1'
 * for totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    // 销售速度分析报表
    public class RptSaleSpeedAnalysisAppService : BaseReportAppService<RptSaleSpeedAnalysisDTO>
    {
        /// <summary>
        /// Each SUM is aliased back to its own column name, so the totals line up with the matching
        /// DTO properties. sale_speed, sale_days and the date columns get no total from this list.
        /// </summary>
        protected override String GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(last_piqty) AS last_piqty,SUM(other_instock_qty) AS other_instock_qty,SUM(sale_qty) AS sale_qty,SUM(last_initStock) AS last_initStock";
        }

        protected override String GetDefaultSort()
        {
            return "last_pidate desc";
        }

        /// <summary>
        /// Builds named parameters from the condition dictionary. The date pair is always added;
        /// each other filter is added only when its value is non-blank after trimming.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            // These defaults apply when no usable date arrives. begin falls back to 1900-01-01 and
            // end to 9999-01-01, so an absent bound filters nothing out.
            DateTime beginDateParam = new DateTime(1900, 1, 1);
            DateTime endDateParam = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // A non-blank string that still converts to null leaves the default in place.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    beginDateParam = (DateTime)beginDate;
            }
            parameters.Add(new SqlParameter("beginDate", beginDateParam));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    // An end date of today or later, with a query time supplied, is capped at that
                    // time. Otherwise the end moves to the last second of that day, so a past end
                    // date D becomes D 23:59:59 and the whole day is included.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        endDateParam = (DateTime)time;
                    else
                    {
                        DateTime date = (DateTime)endDate;
                        endDateParam = date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("endDate", endDateParam));

            // Text filters get a trailing '%' so they act as prefix patterns: a branch_no of 'A01
            // ' becomes 'A01%'.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("sup_no", conditions["sup_no"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("size_id") && !String.IsNullOrEmpty(conditions["size_id"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("size_id", conditions["size_id"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("color_id") && !String.IsNullOrEmpty(conditions["color_id"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("color_id", conditions["color_id"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("item_barcode", conditions["item_barcode"].ToObject<String>().Trim() + "%"));
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
                parameters.Add(new SqlParameter("item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            this.FilterExactQueryFields(conditions, parameters);
            return parameters;
        }
    }

    /// <summary>
    /// Row type used by both report services. Query maps the procedure's result columns onto these
    /// properties by name, and the nullable numbers let missing values come back as null.
    /// </summary>
    public class RptSaleSpeedAnalysisDTO : BaseReportDTO
    {
        public String item_barcode { get; set; }

        public String item_clsname { get; set; }

        public String item_clsno { get; set; }

        public String item_brand { get; set; }

        public String item_brandname { get; set; }

        public String branch_no { get; set; }

        public String branch_name { get; set; }

        public String item_no { get; set; }

        public String item_name { get; set; }

        public String sup_name { get; set; }

        public String supcust_no { get; set; }

        public String color_name { get; set; }

        public String size_name { get; set; }

        public String branch_clsno { get; set; }

        public String branch_clsname { get; set; }

        public String last_pidate { get; set; }

        public Decimal? last_piqty { get; set; }

        public String saleover_date { get; set; }

        public Decimal? stock_qty { get; set; }

        public Decimal? sale_speed { get; set; }

        public int? sale_days { get; set; }

        public Decimal? other_instock_qty { get; set; }

        public Decimal? sale_qty { get; set; }

        public Decimal? last_initStock { get; set; }
    }

    public class RptSaleSpeedWhAnalysisAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptSaleSpeedAnalysisDTO>
    {
        protected override System.String GetSqlString(System.Collections.Generic.Dictionary<System.String, Newtonsoft.Json.Linq.JToken> conditions
        , System.String currentOperId, System.String currentBranchNo, System.String currentBranchTradeType
        , System.Boolean isAreaLogin, System.String currentAreaNo)
        {
            // Row page call: @bidx and @eidx carry the page bounds, @sort and @sort_mode the
            // order, and the trailing flag is '0'.
            String sql = @"exec pr_sale_speed @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @item_barcode, @size_id, @color_id,
@grant_branch, @oper_id, @bidx, @eidx, @sort, @sort_mode, '0'";

            return sql;
        }
        protected override String GetSumSqlString()
        {
            // Totals call: paging and sort are fixed as 0, 0, '', '' and the trailing flag is '1'.
            // CreateReportSum reads the first row of this result, including its row_count column.
            String sql = @"exec pr_sale_speed @begin_date, @end_date, @branch_no, @item_no,
@item_clsno, @item_brand, @supcust_no, @item_barcode, @size_id, @color_id,
@grant_branch, @oper_id, 0, 0, '', '', '1'";

            return sql;
        }
        /// <summary>
        /// There is no default sort; ordering comes only from the sort argument passed into Query.
        /// </summary>
        protected override String GetDefaultSort() { return string.Empty; }
        /// <summary>
        /// Unlike the first service, this always adds all ten filter parameters, with an empty
        /// string for an absent filter, because the procedure call names each of them.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            DateTime beginDateParam = new DateTime(1900, 1, 1);
            DateTime endDateParam = new DateTime(9999, 1, 1);
            // The ?. lets a null token count as blank instead of throwing, so the default is kept.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>()?.Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    beginDateParam = (DateTime)beginDate;
            }
            // Sent as yyyy-MM-dd text, so the default begin date goes out as '1900-01-01'.
            parameters.Add(new SqlParameter("begin_date", System.Data.SqlDbType.Char) { Value = beginDateParam.ToString("yyyy-MM-dd") });

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>()?.Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    // Query and QuerySumData both pass null for time, so this branch is never
                    // taken from those callers.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        endDateParam = (DateTime)time;
                    else
                    {
                        DateTime date = (DateTime)endDate;
                        endDateParam = date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Only the date part survives formatting, so the 23:59:59 added above is dropped and
            // the procedure gets just the end day.
            parameters.Add(new SqlParameter("end_date", System.Data.SqlDbType.Char) { Value = endDateParam.ToString("yyyy-MM-dd") });
            // Fields named in exactFields are sent as typed, without the '%' suffix; the other
            // checked fields become prefix patterns.
            var exactFields = new List<string>();
            if (conditions.ContainsKey("exactFields"))
                exactFields = conditions["exactFields"].ToObject<List<string>>();
            parameters.Add(new SqlParameter("branch_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "branch_no", !exactFields.Contains("branch_no")) });
            parameters.Add(new SqlParameter("item_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_no", !exactFields.Contains("item_no")) });
            parameters.Add(new SqlParameter("item_brand", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_brand", !exactFields.Contains("item_brand")) });
            parameters.Add(new SqlParameter("item_clsno", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_clsno", !exactFields.Contains("item_clsno")) });
            // The procedure's supcust_no parameter takes its value from the sup_no condition key,
            // and exactFields is checked under sup_no too.
            parameters.Add(new SqlParameter("supcust_no", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "sup_no", !exactFields.Contains("sup_no")) });
            // Barcode, size and colour ignore exactFields and always get the '%' suffix when they
            // are non-empty.
            parameters.Add(new SqlParameter("item_barcode", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "item_barcode") });
            parameters.Add(new SqlParameter("size_id", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "size_id") });
            parameters.Add(new SqlParameter("color_id", System.Data.SqlDbType.VarChar) { Value = GetValue(conditions, "color_id") });

            return parameters;
        }
        /// <summary>
        /// Overload that always applies the '%' suffix.
        /// </summary>
        private string GetValue(Dictionary<string, JToken> conditions, string key)
        {
            return GetValue(conditions, key, true);
        }
        /// <summary>
        /// A missing key gives an empty string. A present key is trimmed, a null token counts as
        /// empty, and '%' is appended only when fuzzy and non-empty. So ' 123 ' becomes '123%' and
        /// a blank value stays ''.
        /// </summary>
        private string GetValue(Dictionary<string, JToken> conditions, string key, bool isFuzzy)
        {
            var retValue = string.Empty;

            if (conditions.ContainsKey(key))
            {
                retValue = (conditions[key].ToObject<String>() ?? string.Empty).Trim();
                if (isFuzzy && retValue.Length > 0)
                    retValue += "%";
            }

            return retValue;
        }
        /// <summary>
        /// 因为使用参数化查询, 所以重写方法不做字符串替换
        /// </summary>
        public override ReportSumDTO<RptSaleSpeedAnalysisDTO> CreateReportSum(Dictionary<String, JToken> conditions
            , String currentOperId, String currentBranchNo, String currentBranchTradeType, Boolean isAreaLogin, String currentAreaNo)
        {
            // Keeps its default values when the procedure returns no rows.
            ReportSumDTO<RptSaleSpeedAnalysisDTO> reportSum = new ReportSumDTO<RptSaleSpeedAnalysisDTO>();
            using (DataTable dt = this.QuerySumData(conditions, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is read. Its row_count column gives the total, and the
                    // row is then handed to SyncPropertyValue to fill reportSum.row.
                    DataRow row = dt.Rows[0];
                    reportSum.total = EVMETOR.ESHOP5.Common.SIConverter.TryInt(row["row_count"]);

                    this.SyncPropertyValue(reportSum.row, row);
                    // Set after the sync so that copied values do not overwrite it.
                    reportSum.row.level = 0;
                }
            }

            reportSum.time = System.DateTime.Now;
            return reportSum;
        }

        /// <summary>
        /// Runs the totals call through ADO.NET and returns the raw DataTable for CreateReportSum
        /// to read.
        /// </summary>
        private DataTable QuerySumData(Dictionary<string, JToken> conditions,
            String currentOperId, String currentBranchNo, Boolean isAreaLogin, String currentAreaNo)
        {
            String sqlString = this.GetSumSqlString();
            // GetParams supplies the ten filter parameters, and oper_id and grant_branch complete
            // the twelve names the totals call uses.
            List<SqlParameter> parameters = this.GetParams(conditions, null);
            parameters.Add(new SqlParameter("oper_id", System.Data.SqlDbType.VarChar) { Value = currentOperId });
            parameters.Add(new SqlParameter("grant_branch", System.Data.SqlDbType.VarChar) { Value = this.GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });

            // Needs Repository to be a DbContext whose connection is a SqlConnection; otherwise
            // the cast or the as conversion fails.
            SqlConnection conn =
                ((ICloneable)((DbContext)this.Repository).Database.Connection).Clone() as SqlConnection;

            // Disposing here closes only a copy of the DbContext's connection. The fill opens and closes it
            // itself, since it starts closed.
            using (conn)
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // Allows the procedure up to 360 seconds, instead of the SqlCommand default of 30.
                cmd.CommandTimeout = 360;
                cmd.CommandText = sqlString;
                cmd.Parameters.AddRange(parameters.ToArray());

                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    return dt;
                }
            }
        }

        private string GetGrantBranchString(String currentOperId, String currentBranchNo, Boolean isAreaLogin, String currentAreaNo)
        {
            if (currentOperId == "1001")
                return string.Empty;

            if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
            {
                String grant_branch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, expandArea: true);

                // An empty grant list is replaced by the quoted literal '0', so an operator with
                // no granted branches still sends a non-empty value.
                if (String.IsNullOrEmpty(grant_branch))
                    grant_branch = "'0'";

                return grant_branch;
            }

            return string.Empty;
        }

        /// <summary>
        /// The time argument is not used: GetParams gets null, so the end date is always the given
        /// day.
        /// </summary>
        public override List<RptSaleSpeedAnalysisDTO> Query(Int32? beginPosition, Int32? endPosition, String sort, Boolean asc
             , Dictionary<String, JToken> conditions
             , String currentOperId, String currentBranchNo, String currentBranchTradeType
             , Boolean isAreaLogin, String currentAreaNo, DateTime? time)
        {
            String sqlString = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> parameters = this.GetParams(conditions, null);
            parameters.Add(new SqlParameter("oper_id", System.Data.SqlDbType.VarChar) { Value = currentOperId });
            parameters.Add(new SqlParameter("grant_branch", System.Data.SqlDbType.VarChar) { Value = this.GetGrantBranchString(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo) });
            // Null page bounds become 0 and a null sort becomes an empty string, so every
            // procedure parameter gets a value.
            parameters.Add(new SqlParameter("bidx", beginPosition.HasValue ? beginPosition.Value : 0));
            parameters.Add(new SqlParameter("eidx", endPosition.HasValue ? endPosition.Value : 0));
            parameters.Add(new SqlParameter("sort", System.Data.SqlDbType.VarChar) { Value = sort ?? string.Empty });
            parameters.Add(new SqlParameter("sort_mode", System.Data.SqlDbType.VarChar) { Value = asc ? "asc" : "desc" });

            // SqlQuery maps result columns onto DTO properties by name, and ToList runs the
            // procedure and loads the page.
            var rows = ((DbContext)this.Repository).Database.SqlQuery<RptSaleSpeedAnalysisDTO>(sqlString, parameters.ToArray());
            return rows.ToList();
        }
    }
}
