/*
 * Runs an RFM dimension analysis through a stored procedure and pages its output. Each query sends
 * one batch that first EXECs dbo.pr_vip_rfm_veidoo_analyze and then selects from the global
 * temporary table ##RptVipRFMAnalysisLatitude. Query and CreateReportSum override the base
 * versions to prepend that EXEC, bind only the GetSPParams list, and wrap the SELECT in a CTE for
 * sorting, filtering and row numbering. HandleExportDatas turns HTML character references in
 * rfm_model back into comparison signs for export.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipRFMAnalysisLatitudeAppService : BaseReportAppService<RptVipRFMAnalysisLatitudeDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // No parameters appear here; cond_id is read for the default sort, while the date,
            // branch and dimension values go to the procedure instead.
            var sqlstr = " select cond_id, rfm_model, one_lnum, one_lnum_percent, two_lnum, two_lnum_percent,three_lnum, three_lnum_percent,four_lnum, four_lnum_percent,five_above_lnum, five_above_lnum_percent from ##RptVipRFMAnalysisLatitude ";
            return sqlstr;
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }


        /// <summary>
        /// Empty, so the summary query returns only the row count.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetSPSqlString()
        {
            // The right-hand names must match those GetSPParams creates, because the procedure
            // call and the SELECT run in one batch.
            var sqlstr = " EXEC dbo.pr_vip_rfm_veidoo_analyze @from = @beginDate, @to = @endDate, @branch_no = @branchNo, @st_veidoo = @statisticalDimensions,@st_value=@statisticalRange";
            return sqlstr;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var paras = new List<SqlParameter>();


            // Fallback bounds, used when a date condition is missing or parses to null.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDateCon = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateCon != null)
                {
                    beginDate = beginDateCon.Value;
                }

            }
            // Sent as yyyy-MM-dd text, so any time of day is dropped; a begin time of 14:30 keeps
            // only its date.
            paras.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDateCon = conditions["endDate"].ToObject<DateTime?>();
                if (endDateCon != null)
                {
                   // Query and CreateReportSum pass a null time, so on those paths the end is
                   // always 23:59:59 of the chosen day, sent with seconds below.
                   if (DateTime.Compare(endDateCon.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endDateCon.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));



            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branchNo", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // A lone % is sent when no branch is chosen; a chosen branch gets a trailing % for
                // prefix matching.
                paras.Add(new SqlParameter("@branchNo", "%"));
            }

            // Dimension and range are sent trimmed, with no wildcard, and only when present.
            if (conditions.ContainsKey("statisticalDimensions") && !string.IsNullOrEmpty(conditions["statisticalDimensions"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@statisticalDimensions", conditions["statisticalDimensions"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("statisticalRange") && !string.IsNullOrEmpty(conditions["statisticalRange"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@statisticalRange", conditions["statisticalRange"].ToObject<string>().Trim()));
            }

            return paras;

        }


        public override List<RptVipRFMAnalysisLatitudeDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var spSqlString = GetSPSqlString();
            // Time is passed as null here whatever the caller gave. A missing procedure text is
            // rejected before the SQL is built.
            var spParams = GetSPParams(conditions, default(DateTime?), currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }


            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var paras = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string realSort = defaultSort;
            // A caller's sort is used only if it holds letters, digits, underscores, dots, commas
            // and whitespace, since it is inlined into the SQL text. Anything else falls back to
            // cond_id.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[A-Za-z0-9_\.,\s]+$"))
            {
                realSort = sort;
            }
            // ASC/DESC is added whenever a sort was given, even one that was rejected. Positions
            // are inclusive row numbers, so begin 21 and end 40 return rows 21 through 40. The
            // SafeFilter result is inlined as well.
            var realSql = string.Format("{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSqlString,
                sql,
                realSort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");


            //执行查询数据列表
            var queryDbPrice = Repository.Database.SqlQuery<RptVipRFMAnalysisLatitudeDTO>(realSql, spParams.ToArray());
            // ToList runs the batch, so the procedure executes here before the SELECT reads its
            // table.
            var lst = queryDbPrice.ToList();


            return lst;
        }

        protected override void HandleExportDatas(List<RptVipRFMAnalysisLatitudeDTO> lst)
        {
            foreach (var item in lst)
            {
                // Decodes &#60;, &#61; and &#62; into <, = and >, only for exported rows.
                item.rfm_model = item.rfm_model.Replace("&#60;", "<").Replace("&#61;", "=").Replace("&#62;", ">");

            }
        }
        public override ReportSumDTO<RptVipRFMAnalysisLatitudeDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var summaryResult = new ReportSumDTO<RptVipRFMAnalysisLatitudeDTO>();

            var spSqlString = GetSPSqlString();
            var spParams = GetSPParams(conditions, default(DateTime?), currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumSql = GetSumSqlString();
            var filter = string.Empty;

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Same EXEC-then-CTE batch, counting every row that passes the filter; with the empty
            // sum string, no extra columns follow the count.
            var sumSqlstr = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spSqlString,
                sql,
                !string.IsNullOrEmpty(sumSql) ? ("," + sumSql) : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            // Runs through ADO.NET on the repository's connection; SqlDataAdapter.Fill opens a
            // closed connection and closes it again afterwards.
            var sumCmd = new SqlCommand(sumSqlstr, Repository.Database.Connection as SqlConnection);
            sumCmd.Parameters.AddRange(spParams.ToArray());
            var sumTable = new DataTable();
            var sumAdp = new SqlDataAdapter(sumCmd);
            sumAdp.Fill(sumTable);
            // Only the first row is read. Total goes through SIConverter.TryInt, other columns are
            // copied onto the summary row by name, and its level is set to 0.
            if (sumTable != null && sumTable.Rows.Count > 0)
            {
                var dr = sumTable.Rows[0];
                summaryResult.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(summaryResult.row, dr);
                summaryResult.row.level = 0;
            }

            // Stamped even when no row came back, leaving total at its default.
            summaryResult.time = DateTime.Now;
            return summaryResult;
        }
    }
}
