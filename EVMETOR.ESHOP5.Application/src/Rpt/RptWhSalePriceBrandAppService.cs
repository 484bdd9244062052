/*
 * Serves the warehouse brand price-band report from a stored procedure instead of plain SQL. Each
 * request sends one batch: pr_rpt_whitem_prcspt_analyse in 'rpt_itembrand' mode with parameters
 * from GetSPParams, then a CTE over the global temporary table ##RptWhSalePriceAnalysis.
 * CreateReportSum runs it with @sumFlag 1 to get a row count and the sums from GetSumSqlString.
 * Query runs it with page positions, sorts by row number and returns one page. Both callers add
 * @beginPosition, @endPosition and @sumFlag themselves, because GetSPParams omits them although
 * the exec text names them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWhSalePriceBrandAppService : BaseReportAppService<RptWhSalePriceBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The class columns are renamed to item_brand and item_brandname so the rows bind to
            // RptWhSalePriceBrandDTO. This select runs in the same batch right after the
            // procedure, so it sees the table as the procedure leaves it.
            var unionSqlStr = @"select branch_no, branch_name,
item_clsno as item_brand, item_clsname as item_brandname,
col_split, sale_amt, sale_qty,
avg_profit_amt, sale_amt_rate, sale_qty_rate, avg_profit_amt_rate, profit_rate,
flow_id 
from ##RptWhSalePriceAnalysis";


            return unionSqlStr;
        }

        /// <summary>
        /// Only amounts and quantities are summed; summing the share and rate columns would not
        /// give a meaningful total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return
@"sum(sale_amt) as sale_amt, sum(sale_qty) as sale_qty, sum(avg_profit_amt) as avg_profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "flow_id";
        }

        protected override string GetSPSqlString()
        {
            // Parameter names here must each be supplied. GetSPParams covers most of them and the
            // two callers add the paging and sum flags.
            var unionSqlStr = @"exec pr_rpt_whitem_prcspt_analyse 'rpt_itembrand',@branch_area,@branch_no,@oper_id,@dt_begin,@dt_end,@split_saleprice,@item_clsno,@item_brand,@item_no,@sumFlag,@beginPosition,@endPosition";

            return unionSqlStr;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Every procedure parameter is always added, with DBNull for an unused optional
            // filter, so the exec never lacks a named value.
            var sqlParams = new List<SqlParameter>();
            /*-------------------------------------参数列表-------------------------------------*/

            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // Missing or empty dates fall back to the far-off bounds, so an omitted range covers
            // everything.
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDateObj = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateObj != null)
                {
                    beginDate = (DateTime)beginDateObj;
                }
            }
            // Only the date part is sent, as yyyy-MM-dd.
            sqlParams.Add(new SqlParameter("@dt_begin", beginDate.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDateObj = conditions["endDate"].ToObject<DateTime?>();
                if (endDateObj != null)
                {
                    // An end date of today or later, when time is given, is replaced by that
                    // moment; otherwise it is extended to 23:59:59. Both callers pass null for
                    // time, and the value is formatted date-only anyway.
                    if (DateTime.Compare((DateTime)endDateObj, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)endDateObj).AddHours(23).AddMinutes(59).AddSeconds(59); // 包括当天
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@dt_end", endDate.ToString("yyyy-MM-dd")));
            // Text filters get a trailing '%' so the procedure can prefix-match them, e.g. 'A1'
            // becomes 'A1%'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_no", DBNull.Value));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_brand", DBNull.Value));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_no", DBNull.Value));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_area", DBNull.Value));
            }
            // The procedure receives the current operator id on every call.
            sqlParams.Add(new SqlParameter("@oper_id", currentOperId));

            // Unlike the other keys, split_saleprice is read without a presence check, so
            // conditions must contain it; a null value is sent as DBNull.
            sqlParams.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<decimal?>() ?? (object)DBNull.Value));
            return sqlParams;
        }

        /// <summary>
        /// Returns the row count and sums in the same ReportSumDTO shape the base report produces,
        /// so callers treat both kinds of report alike.
        /// </summary>
        public override Core.ReportSumDTO<RptWhSalePriceBrandDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // 为统一方法，构建与Query一致的返回体
            var result = new ReportSumDTO<RptWhSalePriceBrandDTO>();

            var spsqlString = GetSPSqlString();
            var sqlParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spsqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // Null positions with @sumFlag 1 leave paging to the procedure's non-paged mode; Query
            // sends the opposite combination.
            sqlParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            sqlParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            sqlParams.Add(new SqlParameter("@sumFlag", 1));

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumSqlString = GetSumSqlString();

            // 查询条件
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // The count and sums run over the CTE after the optional sanitized filter, so the
            // totals respect the same filter that Query applies.
            var sqlCmdStr = $@"{spsqlString}; WITH det AS({sqlString}) SELECT COUNT(1) AS total {(!string.IsNullOrEmpty(sumSqlString) ? ("," + sumSqlString) : "")} FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "")}";
            using (var sqlCmd = new SqlCommand(sqlCmdStr, Repository.Database.Connection as SqlConnection))
            {
                sqlCmd.Parameters.AddRange(sqlParams.ToArray());
                using (var da = new SqlDataAdapter(sqlCmd))
                {
                    using (var dt = new DataTable())
                    {
                        da.Fill(dt);

                        // Only the first row is read. total comes from COUNT(1), SyncPropertyValue
                        // copies the matching sum columns into result.row, and level 0 marks it as
                        // the top totals row.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var dr = dt.Rows[0];
                            result.total = dr["total"].TryInt();
                            SyncPropertyValue(result.row, dr);
                            result.row.level = 0;
                        }
                    }
                }
            }

            result.time = DateTime.Now;
            return result;
        }

        /// <summary>
        /// Builds the same batch as CreateReportSum but pages the output. beginPosition and
        /// endPosition are passed to the procedure and also applied to the row numbers.
        /// </summary>
        public override List<RptWhSalePriceBrandDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var spsqlString = GetSPSqlString();
            var sqlParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spsqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // A missing position goes to the procedure as the text "0"; the rn bounds below are
            // then left out.
            sqlParams.Add(new SqlParameter("@beginPosition", beginPosition.HasValue ? beginPosition.Value.ToString() : "0"));
            sqlParams.Add(new SqlParameter("@endPosition", endPosition.HasValue ? endPosition.Value.ToString() : "0"));
            sqlParams.Add(new SqlParameter("@sumFlag", DBNull.Value));

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var defaultSort = GetDefaultSort();

            // 查询条件
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var realSort = defaultSort;
            // A caller sort name is used only if it contains just letters, digits or underscores,
            // since it is inlined into ORDER BY. Anything else falls back to flow_id.
            if (!string.IsNullOrEmpty(sort) && sort.All(c => char.IsLetterOrDigit(c) || c == '_'))
            {
                realSort = sort;
            }

            // ASC or DESC is appended only when a sort was requested, so the default flow_id order
            // is ascending. Both bounds are inclusive: begin 21 and end 40 return rows 21 through
            // 40.
            var sqlCmd = $@"{spsqlString}; WITH det AS({sqlString}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {realSort} {(!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "")}) AS rn, * FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "")} ) SELECT * FROM ret WHERE 1=1  {(beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "")} {(endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "")}";

            var queryResult = Repository.Database.SqlQuery<RptWhSalePriceBrandDTO>(sqlCmd, sqlParams.ToArray());
            return queryResult.ToList();
        }
    }
}
