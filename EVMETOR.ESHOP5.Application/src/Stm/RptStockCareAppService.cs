/*
 * Serves a stock shelf-life warning report by running the pr_rpt_item_valid_noticetips procedure
 * and, in the same SQL batch, a report query built by GetSqlString. Query and CreateReportSum both
 * start from GetSPSqlString and GetSPParams. Each then adds the three parameters the Exec string
 * still needs: @beginPosition, @endPosition and @sumFlag, whose values tell a page request from a
 * totals request. Query filters, numbers and pages the rows through Entity Framework's SqlQuery.
 * CreateReportSum counts and sums the same filtered rows through a SqlDataAdapter and returns one
 * totals row.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockCareAppService : BaseReportAppService<RptStockCareDTO>
    {
        /// <summary>
        /// Appended after COUNT(1) AS total in CreateReportSum; each alias keeps the detail
        /// column's name, so the totals row has the same column names as a detail row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(valid_days) AS valid_days,SUM(rest_days) AS rest_days";
        }

        /* 存储过程 */
        protected override string GetSPSqlString()
        {
            // EXEC passes these eight values by position, so their order here must follow the
            // procedure's parameter order. The order in which SqlParameters are added to the list
            // does not matter, because the batch binds them by name.
            var sqlSp = $" Exec pr_rpt_item_valid_noticetips @sbranch_no,@oper_id,@item_clsno,@item_no,@tips_level,@sumFlag,@beginPosition,@endPosition;  ";
            return sqlSp;
        }
        /* 存储过程参数 */
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Each of the four filters is added even when its key is missing or blank, then with
            // DBNull.Value, because the Exec string names every one and SQL Server rejects an
            // undeclared variable.
            var spParams = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes a prefix pattern: branch '01' is sent as '01%'.
                spParams.Add(new SqlParameter("@sbranch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@sbranch_no", DBNull.Value));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item code is wrapped on both sides, so '123' becomes '%123%' and matches
                // anywhere in the code.
                spParams.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@item_no", DBNull.Value));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("tips_level") && !string.IsNullOrEmpty(conditions["tips_level"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, the level is passed as received, with no trimming and
                // no wildcard.
                spParams.Add(new SqlParameter("@tips_level", conditions["tips_level"].ToObject<string>()));
            }
            else
            {
                spParams.Add(new SqlParameter("@tips_level", DBNull.Value));
            }
            if (conditions.ContainsKey("countDays") && !string.IsNullOrEmpty(conditions["countDays"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@countDays", Convert.ToInt32(conditions["countDays"].ToObject<string>())));
            }

            //当前操作员,调用存储过程，要判断门店老大
            spParams.Add(new SqlParameter("@oper_id", currentOperId));

            return spParams;
        }

        public override List<RptStockCareDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var sqlSp = this.GetSPSqlString();
            var spParams = this.GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sqlSp))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // Missing positions reach the procedure as the string '0', while the CTE applies no rn
            // bound for them. For example, positions 21 and 40 send '21' and '40' and also add rn
            // >= 21 AND rn <= 40.
            spParams.Add(new SqlParameter("@beginPosition", !beginPosition.HasValue ? "0" : beginPosition.Value.ToString()));
            spParams.Add(new SqlParameter("@endPosition", !endPosition.HasValue ? "0" : endPosition.Value.ToString()));
            // A null @sumFlag marks this as the detail call; CreateReportSum passes 1.
            spParams.Add(new SqlParameter("@sumFlag", DBNull.Value));

            var sqlBody = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var spBody = GetParams(conditions, time);
            var defaultSort = this.GetDefaultSort();
            var filter = string.Empty;
            // The client filter is passed through SafeFilter and then inserted as SQL text into
            // the numbered CTE's WHERE clause, so it removes rows before they get a row number.
            if (conditions.ContainsKey("filter")) filter = SafeFilter(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlBody))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var queryOrderBy = defaultSort;

            // A requested sort is used only if it holds nothing but word characters, dots,
            // brackets, commas and spaces; anything else falls back to item_no.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\.\[\], ]+$"))
            {
                queryOrderBy = sort;
            }
            // A direction is added only when a sort was requested. An empty sort gives 'item_no '
            // (server default ascending), 'stock_qty' with asc false gives 'stock_qty DESC', and a
            // rejected sort with asc false gives 'item_no DESC'.
            var orderBy = string.Format("{0} {1} ", queryOrderBy, !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "");
            var queryWhereFilter = !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "";
            var queryWherePage = beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "";
            var queryWhereEnd = endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "";

            // The semicolon before WITH ends the Exec statement, as a CTE requires. ROW_NUMBER
            // runs after the filter, so rn counts only the rows that remain, and the page bounds
            // index into that filtered list.
            var sql = string.Format(
@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1  {4} {5}",
                sqlSp, sqlBody, orderBy, queryWhereFilter, queryWherePage, queryWhereEnd);

            // Result columns are mapped to RptStockCareDTO properties by name, and the batch runs
            // when ToList enumerates the query.
            var query = this.Repository.Database.SqlQuery<RptStockCareDTO>(sql, spParams.ToArray());

            var result = query.ToList();

            return result;
        }

        public override ReportSumDTO<RptStockCareDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var response = new ReportSumDTO<RptStockCareDTO>();

            var sqlSp = this.GetSPSqlString();
            var spParams = this.GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sqlSp))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // No paging here, and @sumFlag 1 marks the totals call.
            spParams.Add(new SqlParameter("@beginPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@endPosition", DBNull.Value));
            spParams.Add(new SqlParameter("@sumFlag", 1));

            var sqlBody = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var SumSqlString = GetSumSqlString();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter")) filter = SafeFilter(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sqlBody))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Without GROUP BY, this aggregate returns exactly one row even when det is empty;
            // total is then 0 and each SUM is NULL.
            var sql = string.Format(
@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                sqlSp, sqlBody, !string.IsNullOrEmpty(SumSqlString) ? "," + SumSqlString : ""
                , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                );

            // Runs through ADO.NET on the connection Entity Framework holds; SqlDataAdapter.Fill
            // opens that connection if it is closed and closes it again afterwards.
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql, this.Repository.Database.Connection as System.Data.SqlClient.SqlConnection);
            cmd.Parameters.AddRange(spParams.ToArray());

            //执行并得到结果集
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
            adapter.Fill(dt);


            // Only the first row is read. total goes through SIConverter.TryInt, the row is handed
            // to SyncPropertyValue with response.row, and level is then forced to 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                response.total = SIConverter.TryInt(row["total"]);
                SyncPropertyValue(response.row, row);
                response.row.level = 0;
            }
            // The time is stamped on every call, even when no row was read.
            response.time = DateTime.Now;
            return response;
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var spBody = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                spBody.Add(new SqlParameter("@sbranch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                spBody.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                spBody.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("tips_level") && !string.IsNullOrEmpty(conditions["tips_level"].ToObject<string>().Trim()))
            {
                spBody.Add(new SqlParameter("@tips_level", conditions["tips_level"].ToObject<string>()));
            }
            return spBody;
        }
    }
}
