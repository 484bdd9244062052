/*
 * Builds the in-transit report for approved distribution sheets of type DO whose order_status is 0
 * or 3. It produces one row per sheet, receiving branch and barcode, comparing the barcode
 * quantity with the second quantity qty2. GetSqlString opens a common table expression named det
 * from RowSql, and GetParams turns the request conditions into SQL parameters. Query completes det
 * with a sorted, row-numbered and paged select, while QuerySum completes it with a single
 * count-and-sum select built from GetSumSqlString. Query passes the request time to GetParams but
 * QuerySum passes null, so the two can resolve the end date bound differently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptRoutingStockQueryDOAppService : BaseReportAppService<RptRoutingStockQueryDODTO>
    {

        protected override string GetSumSqlString()
        {
            // Each alias repeats a det column name, so the sums come back under the same names as
            // the detail columns; QuerySum places this list after COUNT(1) with a leading comma.
            string sumSqlStr = @" sum(real_qty) as real_qty,sum(real_amt) as real_amt,
                      sum(order_qty) as order_qty,sum(order_amt) as order_amt,
                      sum(routing_do_qty) as routing_do_qty,sum(routing_do_amt) as routing_do_amt
                   ";

            return sumSqlStr;
        }

        /// <summary>
        /// A condition is used only when its key exists and its trimmed value is non-empty;
        /// otherwise no parameter of that name is created at all.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the non-empty value converts to a null DateTime?.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (_beginDate != null)
                {
                    beginDate = _beginDate.Value;
                }

                lst.Add(new SqlParameter("@beginDate", beginDate));

            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback used when the non-empty value converts to a null DateTime?.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (_endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, makes the bound that
                    // exact time; any other end date becomes the last second of its own day. For
                    // example, an end date of yesterday becomes yesterday at 23:59:59, and today
                    // with time given becomes time itself; QuerySum supplies no time, so its bound
                    // is always end of day.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) //包含今天，使用最新的日期
                        endDate = time.Value;
                    else
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }


                lst.Add(new SqlParameter("@endDate", endDate));

            }



            // Code-style conditions get a trailing % after trimming, so " A01 " becomes "A01%";
            // color_id, size_id and season_id are passed as exact trimmed values.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }


            return lst;
        }

        /// <summary>
        /// 已审核未完成（order_status 0、3）配送单按调入门店、条码的调出数、调入数（qty2）与在途数（差额），金额按明细单价。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When the operator id is "1001", or the branch is "0000" without an area login, grant
            // stays null and GetGrantBranch is not called; in every other case its result goes to
            // RowSql. The returned text is only the opening "WITH det AS (...)" and is not a
            // complete statement: Query and QuerySum append the rest.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            return "WITH det AS (" + RowSql(conditions, grant) + ")";
        }

        /// <summary>调拨在途行（在途汇总也用）</summary>
        internal static string RowSql(Dictionary<string, JToken> conditions, string grant)
        {
            // A null qty2 counts as 0, the in-transit quantity is qty minus qty2, and every amount
            // multiplies its quantity by the detail line's valid_price. For example, qty 10, qty2
            // 4 and valid_price 2.5 give order_qty 4, routing_do_qty 6 and routing_do_amt 15. The
            // detail line is matched on both sheet_no and item_no, and the branch both shown and
            // handed to the shared Where builder is the receiving branch m.d_branch_no.
            return @"SELECT m.sheet_no, m.order_status, m.d_branch_no AS branch_no, dbo.fn_get_branch_name(m.d_branch_no) AS branch_name,
                q.qty AS real_qty, q.qty * d.valid_price AS real_amt,
                ISNULL(q.qty2, 0) AS order_qty, ISNULL(q.qty2, 0) * d.valid_price AS order_amt,
                q.qty - ISNULL(q.qty2, 0) AS routing_do_qty, (q.qty - ISNULL(q.qty2, 0)) * d.valid_price AS routing_do_amt,
                " + RptRoutingStockQuerySql.ItemColumns + @"
            FROM t_im_sheet_master m
            INNER JOIN t_im_sheet_barcode_qty q ON q.sheet_no = m.sheet_no
            INNER JOIN t_im_sheet_detail d ON d.sheet_no = q.sheet_no AND d.item_no = q.item_no" + RptRoutingStockQuerySql.ItemJoins + @"
            WHERE m.trans_no = 'DO' AND m.approve_flag = '1' AND m.order_status IN ('0','3')"
                + RptRoutingStockQuerySql.Where(conditions, "m.d_branch_no", grant);
        }

        protected override string GetDefaultSort()
        {
            // This string carries its own asc directions, so Query appends no direction when it
            // falls back to it.
            return "sheet_no asc,branch_no asc,item_no asc,item_barcode asc";
        }

        public override List<RptRoutingStockQueryDODTO> Query(int? beginPosition,
            int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {


            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> lst = GetParams(conditions, time);

            if (lst == null || lst.Count == 0)
            {
                lst = new List<SqlParameter>();
            }

            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The filter from SafeFilter is appended with AND inside the ret expression, so it
                // is applied before rows are numbered.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // A caller sort survives only if it consists of word characters, whitespace, commas,
            // dots and square brackets; anything else is discarded and the default sort is used.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
            {
                sort = null;
            }

            string sortField = defaultSort;
            if (!string.IsNullOrEmpty(sort))
            {
                sortField = sort;
            }

            // Row numbers are assigned over the filtered, sorted det rows, and both paging bounds
            // are inclusive: beginPosition 21 and endPosition 40 return rn 21 through 40, twenty
            // rows. With a caller sort, the ASC or DESC chosen by asc is placed after the whole
            // sort string, so in SQL it binds to its last column. ARITHABORT is switched on for
            // the batch and off again at its end.
            string sql = string.Format(@"set ARITHABORT ON;  {0}, ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                sqlStr, sortField, !string.IsNullOrEmpty(sort) ? asc ? "ASC" : "DESC" : "",
                !string.IsNullOrEmpty(filter) ? string.Format(@"AND {0}", filter) : "", beginPosition != null ? string.Format(@" AND rn >= {0}", beginPosition.Value) : "",
                endPosition != null ? string.Format(@" AND rn <= {0}", endPosition.Value) : "");

            // The list is handed to DtbHanddler before being returned; only q itself is returned.
            var q = Repository.QueryReadUncommitted<RptRoutingStockQueryDODTO>(sql, lst.ToArray());

            DtbHanddler(q, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);


            return q;
        }


        public override ReportSumDTO<RptRoutingStockQueryDODTO> CreateReportSum(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // If the sum query yields no rows, total and row keep their defaults; time is stamped
            // either way.
            ReportSumDTO<RptRoutingStockQueryDODTO> e = new ReportSumDTO<RptRoutingStockQueryDODTO>();
            DataTable dtb = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dtb != null && dtb.Rows.Count > 0)
            {
                DataRow dr = dtb.Rows[0];
                // Only the first row is read, with total from the COUNT(1) column.
                // SyncPropertyValue receives that row, whose other columns are the sums named as
                // in GetSumSqlString, and the summary row's level is then set to 0.
                e.total = dr["total"].TryInt();
                SyncPropertyValue(e.row, dr);
                e.row.level = 0;
            }

            e.time = DateTime.Now;

            return e;
        }

        protected DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Uses the same det expression and filter as Query, but with no sort and no paging;
            // the time passed to GetParams is null, so the end date always resolves to the end of
            // the requested day.
            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSqlStr = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            List<SqlParameter> lst = GetParams(conditions, null);


            if (lst == null || lst.Count == 0)
            {
                lst = new List<SqlParameter>();
            }

            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Yields a single row holding the row count as total plus, when a sum list exists, the
            // summed quantity and amount columns.
            string sql = string.Format(@"set ARITHABORT ON; {0} SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ",
                sqlStr, !string.IsNullOrEmpty(sumSqlStr) ? "," + sumSqlStr : "",
                !string.IsNullOrEmpty(filter) ? string.Format(@"AND {0}", filter) : "");


            DataTable dtb = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, lst.ToArray());

            return dtb;
        }



    }
}
