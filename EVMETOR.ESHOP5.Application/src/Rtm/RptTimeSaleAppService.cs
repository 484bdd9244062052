/*
 * Produces an hourly sales report by running one SQL batch that fills a temporary table from the
 * stored procedure pr_get_sale_forhour and returns three result sets: the sorted and optionally
 * paged rows, a single totals row, and a row count. QueryProc expands the template from
 * GetSqlString with sort, filter, paging and a per-call table suffix, and binds the values built
 * by GetParams plus the branch grant string. CreateReportSum runs the batch unpaged at a moment it
 * records in the result, and Export can pass that moment back through sum.time so both use the
 * same end-time cutoff. Export converts the rows, appends the totals row and writes an Excel file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 时段销售统计应用服务
    /// </summary>
    public class RptTimeSaleAppService : BaseReportAppService<RptTimeSaleDTO>
    {
        /// <summary>
        /// Returns false with a message in error when there are no rows or when any step throws;
        /// otherwise returns true with the Excel path in filePath.
        /// </summary>
        public override bool Export(string sort, bool asc,
            ReportSumDTO<RptTimeSaleDTO> sum,
            List<ExcelColumn> columns, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                // With no sum, time stays null, so GetParams ends even a current-day range at
                // 23:59:59 instead of at a recorded query moment.
                DateTime? time = null;
                if (sum != null)
                {
                    time = sum.time;
                }
                // Null begin and end positions add no rn bounds, so every row is exported.
                var ds = QueryProc(null, null, sort, asc, conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                var data = ds.Tables[0].ConvertToModel<RptTimeSaleDTO>().ToList();
                var sumdata = ds.Tables[1].ConvertToModel<RptTimeSaleDTO>().FirstOrDefault();
                // The empty check comes before the totals row is added, so a result with only
                // totals is reported as no data.
                if (data.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(data);
                if (sumdata != null)
                {
                    HandleExportSumDatas(sumdata);
                    // The totals row gets its own handling and is appended after the detail rows,
                    // so it is written as the last row.
                    data.Add(sumdata);
                }
                var formatterDic = CreateExcelColumnFormatterDic();
                var styleDic = CreateExcelColumnStyleDic();
                var orderedcolumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(data, orderedcolumns, formatterDic, styleDic, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// 合计：存储过程的合计行与行数（查询语句是 QueryProc 展开的模板，不能套在基类的合计查询中）
        /// </summary>
        public override ReportSumDTO<RptTimeSaleDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The moment is taken once and stored in the result, so a later Export given this
            // result can reuse the same cutoff.
            var result = new ReportSumDTO<RptTimeSaleDTO> { time = DateTime.Now };
            var ds = QueryProc(null, null, null, true, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, result.time);
            // With fewer than three tables, row and total keep the defaults set by ReportSumDTO.
            if (ds.Tables.Count > 2)
            {
                result.row = ds.Tables[1].ConvertToModel<RptTimeSaleDTO>().FirstOrDefault() ?? result.row;
                // Table 2 holds the single count from the batch's last SELECT; an empty table
                // gives 0.
                result.total = ds.Tables[2].Rows.Count > 0 ? SIConverter.TryInt(ds.Tables[2].Rows[0][0]) : 0;
            }
            result.row.level = 0;
            return result;
        }
        /// <summary>
        /// beginPosition and endPosition are inclusive bounds on the rn column produced by
        /// ROW_NUMBER.
        /// </summary>
        public DataSet QueryProc(int? beginPosition, int? endPosition,
            string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var paras = this.GetParams(conditions, time);

            var grantBranch = GrantByBranch("t_rm_saleflow", "branch_no", conditions,
                currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The grant string is passed to the procedure as a parameter, not spliced into the
            // text.
            paras.Add(new SqlParameter("@grant_str", grantBranch));

            var defaultSort = this.GetDefaultSort();
            string filter = String.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The filter text is spliced into placeholder {2}, which restricts both the paged
                // rows and the count query.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (String.IsNullOrEmpty(sql))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            var ds = new DataSet();

            // Format "N" gives 32 hex digits without hyphens, so each call gets its own temp table
            // name.
            var tempTableName = Guid.NewGuid().ToString("N");
            // Placeholders map as {0} sort column, {1} direction, {2} filter, {3} and {4} rn
            // bounds, {5} table suffix. The sort argument only decides whether a direction is
            // written; the column is always the default. Example: sort "x", asc false, positions 1
            // and 20 give "ORDER BY ahour DESC" and "AND rn >= 1 AND rn <= 20".
            var expansionSql = string.Format(sql, defaultSort,
                !String.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !String.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "",
                tempTableName);
            using (var conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    // All statements, including creating and dropping the temp table, run in one
                    // read-uncommitted transaction on this connection.
                    var tran = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                    try
                    {
                        var cmd = new SqlCommand(expansionSql, conn, tran);
                        var da = new SqlDataAdapter(cmd);
                        // The timeout is 360 seconds.
                        cmd.CommandTimeout = 360;
                        cmd.Parameters.AddRange(paras.ToArray());
                        // Fill creates one DataTable per result set, in batch order: rows, totals,
                        // count.
                        da.Fill(ds);
                        tran.Commit();

                    }
                    catch (Exception ex)
                    {
                        // On failure the transaction is rolled back before the exception is
                        // rethrown.
                        tran.Rollback();
                        throw ex;
                    }
                    finally
                    {
                        if (tran != null)
                            tran.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
            return ds;
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {
            // The EXEC arguments are positional and must match the procedure's parameter order;
            // the temp table columns must match what the procedure returns. The rn numbering is
            // computed after filter {2} and before bounds {3} and {4}, so paging counts only
            // filtered rows.
            string sqlStr = @"
                            CREATE TABLE #RptTimeSaleTemp_{5}(ahour VARCHAR(20), count int, sale_amt decimal(16,4), kl_rate DECIMAL(5,4), saleamt_rate DECIMAL(5,4), kd_amt DECIMAL(16,4),passenger_num INT,conversion DECIMAL(16,4))
                            INSERT #RptTimeSaleTemp_{5} EXEC pr_get_sale_forhour @beginDate,@endDate,@branch_no,@item_no,@item_clsno,@brand_no,@grant_str,@sale_man;
                            with ret as (SELECT ROW_NUMBER() OVER(ORDER BY {0} {1}) AS rn,* FROM #RptTimeSaleTemp_{5} where 1=1 {2}) select * from ret where 1=1 {3} {4}
                            SELECT  SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,1.00 as saleamt_rate,1.00 as kl_rate,(case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt  FROM #RptTimeSaleTemp_{5};
                            select count(1) as total from #RptTimeSaleTemp_{5} where 1=1 {2}; 
                            DROP TABLE #RptTimeSaleTemp_{5}";
            return sqlStr;
        }
        /// <summary>
        /// In the totals, kd_amt is total sale_amt divided by total count, or 0 when the count sum
        /// is 0; for example sale_amt 300 and count 4 give 75.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(count) AS count,SUM(sale_amt) AS sale_amt,SUM(passenger_num) AS passenger_num,
                     1.00 as saleamt_rate,
                     1.00 as kl_rate,
                     (case SUM(count) when 0 then 0 else SUM(sale_amt) / SUM(count) end)  as kd_amt ";
        }
        /// <summary>
        /// This column is always the ORDER BY column in QueryProc.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "ahour";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            // @beginDate is only added for a non-blank value; 1900-01-01 is used if the conversion
            // yields null.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                var cacheDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (cacheDate.HasValue)
                {
                    beginTime = cacheDate.Value;
                }
                paras.Add(new SqlParameter("@beginDate", beginTime));
            }
            // @endDate is likewise added only for a non-blank value.
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                var cacheDate = conditions["endDate"].ToObject<DateTime?>();
                var endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (cacheDate.HasValue)
                {
                    // An end date of today or later is cut off at the supplied query time when one
                    // is given; any earlier end date, such as yesterday, is extended to 23:59:59
                    // of that day.
                    if (DateTime.Compare(cacheDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = cacheDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // A trailing "%" is appended, so "01" becomes "01%"; an absent or blank value
                // sends an empty string.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                paras.Add(new SqlParameter("@branch_no", ""));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                paras.Add(new SqlParameter("@item_clsno", ""));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                paras.Add(new SqlParameter("@item_no", ""));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                paras.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                paras.Add(new SqlParameter("@sale_man", ""));
            }
            // @brand_no is always sent empty, because no condition is read for it.
            paras.Add(new SqlParameter("@brand_no", ""));
            return paras;
        }
    }

    /// <summary>
    /// Properties match the temp table columns by name for ConvertToModel; conversion is not
    /// produced by the totals query, so it is left unset in the totals row.
    /// </summary>
    public class RptTimeSaleDTO : BaseReportDTO
    {
        public string ahour { get; set; }

        public Int32 count { get; set; }

        public Decimal? kl_rate { get; set; }

        public Decimal? sale_amt { get; set; }

        public Decimal? saleamt_rate { get; set; }

        public Decimal? kd_amt { get; set; }

        public int passenger_num { get; set; }

        public Decimal? conversion { get; set; }
    }
}
