/*
 * Runs the take-out order report as one SQL batch: a stored procedure call followed by a CTE query
 * whose body comes from the inherited GetSqlString. Query numbers the filtered rows with
 * ROW_NUMBER on the sort column and returns one page inside a read-uncommitted transaction.
 * CreateReportSum runs the same procedure and CTE to count the filtered rows and sum sale_qty and
 * sale_amt into one summary row. GetParams always adds both date parameters, and fills in defaults
 * when a date is absent.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTakeOutQueryAppService : BaseReportAppService<RptTakeOutQueryDTO>
    {

        /// <summary>
        /// Paging happens in SQL. Only rows whose rn lies between beginPosition and endPosition,
        /// both inclusive, are returned: 11 and 20 give ten rows. A null bound leaves that side
        /// open.
        /// </summary>
        public override List<RptTakeOutQueryDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            String spString = GetSPSqlString();
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            // GetSqlString is not overridden in this class, so the inherited version supplies the
            // body of the det CTE.
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> paramValues = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();    // 获取默认排序
            string filter = string.Empty;       // 动态条件

            // The filter text goes through SafeFilter and is applied in the ret CTE before
            // numbering, so rn counts only the filtered rows.
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (String.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string sortSql = defaultSort;
            // A sort value is used only if every character is a letter, digit, underscore or dot;
            // anything else falls back to the default sort. The direction is still added whenever
            // sort is non-empty. So "name desc", which has a space, sorts by order_no descending
            // when asc is false.
            if (!string.IsNullOrEmpty(sort) && sort.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.'))
            {
                sortSql = sort;
            }
            // The batch runs the procedure first, then the CTE query with ARITHABORT on, and sets
            // ARITHABORT off again at the end.
            string sql = string.Format("{0}; set ARITHABORT ON;  WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ",
                spString, sqlString, sortSql, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                 endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // Under read-uncommitted isolation the read may see uncommitted changes. The list is
            // materialized with ToList before the commit, and any error rolls the transaction back
            // and is thrown again.
            using (DbContextTransaction trans = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<RptTakeOutQueryDTO> query = this.Repository.Database.SqlQuery<RptTakeOutQueryDTO>(
                        sql, paramValues.ToArray());

                    List<RptTakeOutQueryDTO> ret = query.ToList();
                    trans.Commit();

                    return ret;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// One batch counts the filtered rows and adds the sums from GetSumSqlString. The first
        /// result row then fills total and resultDto.row.
        /// </summary>
        public override ReportSumDTO<RptTakeOutQueryDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptTakeOutQueryDTO> resultDto = new ReportSumDTO<RptTakeOutQueryDTO>();

            string spString = GetSPSqlString();
            List<SqlParameter> spParams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

            if (string.IsNullOrEmpty(spString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumString = GetSumSqlString();
            string filter = string.Empty;

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            // time is null here, so an end date of today or later becomes 23:59:59 of that day
            // rather than the caller's time that Query may use.
            List<SqlParameter> paramValues = GetParams(conditions, null);

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // There is no ROW_NUMBER or paging here, so the count covers every row that passes the
            // filter.
            string sql = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spString,
                sqlString,
                !string.IsNullOrEmpty(sumString) ? "," + sumString : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // The command runs on the repository's own connection. SqlDataAdapter.Fill opens it if
            // it is closed and closes it again afterwards.
            SqlCommand sqlCommand = new SqlCommand(sql, this.Repository.Database.Connection as SqlConnection);
            sqlCommand.Parameters.AddRange(paramValues.ToArray());

            DataTable table = new DataTable();

            SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
            sqlAdapter.Fill(table);

            // When no row comes back, total and row keep their defaults; time is set either way.
            if (table != null && table.Rows.Count > 0)
            {
                var row = table.Rows[0];
                resultDto.total = row["total"].TryInt();

                this.SyncPropertyValue(resultDto.row, row);
                resultDto.row.level = 0; // 设置footer行的level 固定为0
            }

            resultDto.time = DateTime.Now;

            return resultDto;
        }


        protected override string GetSPSqlString()
        {
            // The procedure runs with no arguments at the head of both the page batch and the
            // summary batch.
            string sql = " Exec pr_rpt_takeout;  ";

            return sql;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Returns an empty list, to match the argument-free procedure call.
            var result = new List<SqlParameter>
            {

            };

            return result;
        }
        protected override string GetSumSqlString()
        {
            // These two sums become the summary columns next to total.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "order_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            #region 存储过程头部参数
            // Unlike the other reports, @beginDate and @endDate are added in every case. They
            // default to 1900 and the far-future value when their conditions are missing, blank or
            // convert to null.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var sBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (sBeginDate.HasValue)
                {
                    beginDate = sBeginDate.Value;
                }
            }
            result.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date of today or later is replaced by time when time is given; an earlier
                // date runs to 23:59:59 of that day.
                var sEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (sEndDate.HasValue)
                {
                    // 如果该字段是当前时间以及之后的时间，则以传入的当前时间为准。
                    if (DateTime.Compare(sEndDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = sEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));

            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                string sheet_no = conditions["sheet_no"].ToObject<string>().Trim();

                // Hyphens are removed before the prefix match, so "AB-12" becomes "AB12%".
                if (sheet_no.Contains('-'))
                {
                    sheet_no = sheet_no.Replace("-", "");
                }

                result.Add(new SqlParameter("@sheet_no", sheet_no + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));

            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + '%'));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));

            }
            if (conditions.ContainsKey("order_state") && !string.IsNullOrEmpty(conditions["order_state"].ToObject<string>().Trim()))
            {
                string orderState = conditions["order_state"].ToObject<string>().Trim();
                // Order state is matched exactly, with no wildcard.
                result.Add(new SqlParameter("@order_state", orderState));
            }
            #endregion


            return result;
        }
    }
}
