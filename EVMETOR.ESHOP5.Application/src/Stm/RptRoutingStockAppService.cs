/*
 * Builds two paged in-transit stock reports over SQL Server, plus the row type and the grid column
 * rules that go with them. The purchase-order report selects approved, unfinished PO barcode rows
 * with order, arrived and outstanding quantities and amounts. The summary report unions those PO
 * rows with transfer and wholesale in-transit rows, groups them by branch and barcode, and adds
 * current barcode stock. In both services GetSqlString yields only a "WITH det AS (...)" common
 * table expression and GetParams yields the matching SqlParameters. Query and QuerySum then wrap
 * det in a row-numbered page or in a count-and-sum select, so the CTE text must end right after
 * det's closing parenthesis. The grid column class adds amount columns to a grid layout only when
 * the operator's price rights allow them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 采购在途
    /// </summary>
    public class RptRoutingStockQueryPOAppService : BaseReportAppService<RptRoutingStockQueryPODTO>
    {
        /// <summary>
        /// QuerySum places this column list after "COUNT(1) AS total" with a leading comma; each
        /// alias repeats a det column name, so the total row is named like the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" sum(real_qty) as real_qty,sum(real_amt) as real_amt,
                      sum(order_qty) as order_qty,sum(order_amt) as order_amt,
                      sum(routing_po_qty) as routing_po_qty,sum(routing_po_amt) as routing_po_amt
                   ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            // A non-blank beginDate that still converts to null falls back to a fixed early floor,
            // so @beginDate is always a real date once the key is given.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 00, 00, 00);
                if (null != beginDate)
                {
                    _beginDate = beginDate.Value;
                }
                pars.Add(new SqlParameter("@beginDate", _beginDate));
            }
            // endDate picks its upper bound by case: a value that converts to null keeps a
            // far-future ceiling, a date of today or later uses the caller's snapshot time when
            // one is passed, and any other date is extended to 23:59:59 of that day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 00, 00, 00);
                if (null != endDate)
                {
                    // With endDate set to today, Query passes its time, so rows are cut off at
                    // that instant; QuerySum passes null and so takes today 23:59:59. An endDate
                    // of yesterday gives yesterday 23:59:59 in both.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        // For a day valued at midnight, this makes the bound cover the whole day
                        // down to its last second.
                        _endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pars.Add(new SqlParameter("@endDate", _endDate));
            }


            // Only the PO service reads the supplier filter; the summary service's GetParams has
            // no supply_no, matching its SQL, which never adds the supplier clause.
            if (conditions.ContainsKey("supply_no") && !string.IsNullOrEmpty(conditions["supply_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@supply_no", conditions["supply_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            // Colour and size ids are matched whole, so no wildcard is appended.
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            // Returns an empty list, not null, when no condition is set; the callers still guard
            // for null.
            return pars;
        }

        /// <summary>
        /// 已审核未完成（order_status 0、1）采购订单按条码的订单数、到货数（qty2）与在途数（差额），金额按明细单价。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // grant is left null when currentOperId is "1001", or when currentBranchNo is "0000"
            // outside area login; otherwise GetGrantBranch supplies it, with the last flag set to
            // true. The same grant string is then handed to RowSql and on to Where.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The supplier clause is appended after RowSql's WHERE text, so it joins the same AND
            // chain, and the closing parenthesis ends det. RowSql itself carries no supplier
            // filter, so the summary report, which reuses RowSql, is not narrowed by supplier.
            return "WITH det AS (" + RowSql(conditions, grant)
                + (RptRoutingStockQuerySql.Has(conditions, "supply_no") ? " AND m.supcust_no LIKE @supply_no" : "") + ")";
        }

        /// <summary>采购在途行（在途汇总也用），条件为在途查询共用的条件</summary>
        internal static string RowSql(Dictionary<string, JToken> conditions, string grant)
        {
            // Gives one row per barcode quantity line of a PO sheet, priced from the matching
            // detail line's valid_price. For example, qty 10, qty2 4 and valid_price 25 give
            // real_amt 250, order_qty 4, order_amt 100, routing_po_qty 6 and routing_po_amt 150; a
            // null qty2 counts as 0, so the whole qty is outstanding. Suppliers are left-joined on
            // supcust_flag 'S', so a row with no matching supplier is kept with a null name. The
            // text ends with the Where clause and no closing parenthesis, so callers can append
            // more AND terms.
            return @"SELECT m.sheet_no, m.order_status, m.branch_no, dbo.fn_get_branch_name(m.branch_no) AS branch_name,
                q.qty AS real_qty, q.qty * d.valid_price AS real_amt,
                ISNULL(q.qty2, 0) AS order_qty, ISNULL(q.qty2, 0) * d.valid_price AS order_amt,
                q.qty - ISNULL(q.qty2, 0) AS routing_po_qty, (q.qty - ISNULL(q.qty2, 0)) * d.valid_price AS routing_po_amt,
                m.supcust_no, sup.sup_name AS supcust_name, " + RptRoutingStockQuerySql.ItemColumns + @"
            FROM t_pm_sheet_master m
            INNER JOIN t_im_sheet_barcode_qty q ON q.sheet_no = m.sheet_no
            INNER JOIN t_pm_sheet_detail d ON d.sheet_no = q.sheet_no AND d.item_no = q.item_no" + RptRoutingStockQuerySql.ItemJoins + @"
            LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no = m.supcust_no AND sup.supcust_flag = 'S'
            WHERE m.trans_no = 'PO' AND m.approve_flag = '1' AND m.order_status IN ('0','1')"
                + RptRoutingStockQuerySql.Where(conditions, "m.branch_no", grant);
        }

        /// <summary>
        /// Used when no valid sort comes in; its directions are written into the string, so Query
        /// adds no ASC/DESC after it.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no asc,branch_no asc,item_no asc,item_barcode asc";
        }

        /// <summary>
        /// Builds the page in three steps: the det CTE from GetSqlString, then a second CTE ret
        /// that numbers det rows with ROW_NUMBER over the chosen sort, then the rows whose rn falls
        /// between beginPosition and endPosition inclusive. The rows are read into the DTO, and
        /// DtbHanddler is called on the list with the same caller context before the list is
        /// returned.
        /// </summary>
        public override List<RptRoutingStockQueryPODTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> pars = GetParams(conditions, time);
            // Kept for overrides that return null; an empty list still lets ToArray pass no
            // parameters.
            if (null == pars || 0 == pars.Count)
            {
                pars = new List<SqlParameter>();
            }
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            // The free-form filter is used only as SafeFilter returns it. It is inserted after
            // "AND" inside ret, so it filters rows before they are numbered, and paging counts
            // only matching rows.
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // A caller's sort is kept only if every character is a word character, whitespace,
            // comma, dot or square bracket. Anything else drops it, and the default sort is used
            // with no direction keyword.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
            {
                sort = null;
            }
            string _defaultSort = defaultSort;
            if (false == string.IsNullOrEmpty(sort))
            {
                _defaultSort = sort;
            }

            // The direction is appended once, after the whole sort text, so "branch_no,item_no"
            // with asc false becomes "ORDER BY branch_no,item_no DESC", which reverses only
            // item_no. Paging bounds are 1-based and inclusive: beginPosition 21 and endPosition
            // 40 return rn 21 through 40, which is 20 rows, and a null bound leaves that side
            // open. ARITHABORT is turned on for the statement and off again at its end.
            string sqlMain = string.Format(@"set ARITHABORT ON;  {0}, ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ", sql, _defaultSort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
			List<RptRoutingStockQueryPODTO> res = Repository.QueryReadUncommitted<RptRoutingStockQueryPODTO>(sqlMain, pars.ToArray()).ToList();
            DtbHanddler(res, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return res;
        }

        /// <summary>
        /// Returns one total row. total is the filtered det row count, the other columns come from
        /// the sums in QuerySum, and level is set to 0 on that row. If QuerySum yields no table or
        /// no rows, total and row stay as the new ReportSumDTO created them, but time is still
        /// stamped.
        /// </summary>
        public override ReportSumDTO<RptRoutingStockQueryPODTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptRoutingStockQueryPODTO> res = new ReportSumDTO<RptRoutingStockQueryPODTO>();
            DataTable dtbSum = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (null != dtbSum && dtbSum.Rows.Count > 0)
            {
                DataRow sumRow = dtbSum.Rows[0];
                res.total = sumRow["total"].TryInt();
                // 变量总和
                SyncPropertyValue(res.row, sumRow);
                res.row.level = 0;
            }
            // time is the server clock at the end of this call, not the snapshot time used by
            // Query.
            res.time = DateTime.Now;
            return res;
        }

        /// <summary>
        /// 求和查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Uses the same det CTE and filter as Query, so total matches the number of rows
            // paging can reach. GetParams receives a null time here, so an endDate of today or
            // later is bounded at 23:59:59 rather than at Query's snapshot.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            List<SqlParameter> pars = GetParams(conditions, null);
            if (null == pars || 0 == pars.Count)
            {
                pars = new List<SqlParameter>();
            }
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // There is no ret CTE and no ordering here: the count and sums read straight from det
            // after the filter, and an empty sum list leaves just the count.
            string sqlSum = string.Format(@"set ARITHABORT ON; {0} SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            return ((DbContext)Repository).Database.SqlQueryForDatatable(sqlSum, CommandType.Text, pars.ToArray());
        }       
    }

    /// <summary>
    /// 在途汇总
    /// </summary>
    public class RptRoutingStockQueryGroupAppService : BaseReportAppService<RptRoutingStockQueryGroupDTO>
    {
        /// <summary>
        /// All three UNION ALL branches select this column list, and the GROUP BY and det's select
        /// list repeat it column by column. A column changed here must change in those places, and
        /// in the DTO, in the same order.
        /// </summary>
        private const string GroupColumns = "branch_no, item_no, item_name, item_barcode, color_name, size_name, item_clsno, item_clsname, item_brand, item_brandname, season_name, year_no, item_subno, item_size, unit_no";

        /// <summary>
        /// 采购、调拨、批发在途行（同三张在途查询，条件为它们共用的条件）按门店与条码汇总，在途合计为三者之和，
        /// 库存为该门店（及其下仓位）的条码库存。差异数没有文件说明由哪些数相减，为空。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Same grant rule as the PO report; the one grant string is passed to all three RowSql
            // builders, so every source receives the same value.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Each source fills its own quantity and amount pair and puts zeros in the others.
            // After GROUP BY, a branch and barcode with PO 6, transfer 3 and wholesale 0 shows
            // routing_po_qty 6, routing_do_qty 3, routing_ss_qty 0 and total_routing_qty 9.
            // stock_qty sums the stock rows of the same barcode whose branch_no starts with the
            // trimmed group branch, so branch 01 also counts 0101 and 0102; a group with no stock
            // rows gets 0.
            return @"WITH det AS (SELECT t.branch_no, dbo.fn_get_branch_name(t.branch_no) AS branch_name, t.item_no, t.item_name, t.item_barcode, t.color_name, t.size_name,
                t.item_clsno, t.item_clsname, t.item_brand, t.item_brandname, t.season_name, t.year_no, t.item_subno, t.item_size, t.unit_no,
                SUM(t.routing_po_qty) AS routing_po_qty, SUM(t.routing_po_amt) AS routing_po_amt, SUM(t.routing_do_qty) AS routing_do_qty,
                SUM(t.routing_do_amt) AS routing_do_amt, SUM(t.routing_ss_qty) AS routing_ss_qty, SUM(t.routing_ss_amt) AS routing_ss_amt,
                SUM(t.routing_po_qty + t.routing_do_qty + t.routing_ss_qty) AS total_routing_qty,
                ISNULL((SELECT SUM(stock.stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(t.branch_no) + '%' AND stock.item_barcode = t.item_barcode), 0) AS stock_qty,
                CAST(NULL AS decimal(16,4)) AS diff_qty
            FROM (SELECT " + GroupColumns + @", routing_po_qty, routing_po_amt, 0 AS routing_do_qty, 0 AS routing_do_amt, 0 AS routing_ss_qty, 0 AS routing_ss_amt
                FROM (" + RptRoutingStockQueryPOAppService.RowSql(conditions, grant) + @") po
                UNION ALL SELECT " + GroupColumns + @", 0, 0, routing_do_qty, routing_do_amt, 0, 0
                FROM (" + RptRoutingStockQueryDOAppService.RowSql(conditions, grant) + @") dl
                UNION ALL SELECT " + GroupColumns + @", 0, 0, 0, 0, routing_ss_qty, routing_ss_amt
                FROM (" + RptRoutingStockQuerySSAppService.RowSql(conditions, grant) + @") ss) t
            GROUP BY t.branch_no, t.item_no, t.item_name, t.item_barcode, t.color_name, t.size_name, t.item_clsno, t.item_clsname,
                t.item_brand, t.item_brandname, t.season_name, t.year_no, t.item_subno, t.item_size, t.unit_no)";
        }

        /// <summary>
        /// Sums run over the grouped det rows; diff_qty is NULL in every det row, so its sum comes
        /// back NULL.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" sum(routing_po_qty) as routing_po_qty,sum(routing_po_amt) as routing_po_amt,
                      sum(routing_do_qty) as routing_do_qty,sum(routing_do_amt) as routing_do_amt,
                      sum(routing_ss_qty) as routing_ss_qty,sum(routing_ss_amt) as routing_ss_amt,
                      sum(total_routing_qty) as total_routing_qty,sum(stock_qty) as stock_qty,sum(diff_qty) as diff_qty
                   ";
        }

        /// <summary>
        /// Handles conditions the same way as the PO service's GetParams, except that supply_no is
        /// never read.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 00, 00, 00);
                if (null != beginDate)
                {
                    _beginDate = beginDate.Value;
                }
                pars.Add(new SqlParameter("@beginDate", _beginDate));
            }
            // Same endDate cases as the PO service: today or later uses the passed time, and any
            // earlier date is extended to the end of that day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 00, 00, 00);
                if (null != endDate)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        _endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pars.Add(new SqlParameter("@endDate", _endDate));
            }
            

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            return pars;
        }

        /// <summary>
        /// Default order of the grouped rows; the directions are written into the string, as in the
        /// PO report.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no asc,item_no asc,item_barcode asc";
        }

        /// <summary>
        /// Same paging pipeline as the PO report's Query, run over the grouped det. rn counts
        /// groups, so beginPosition and endPosition page by branch and barcode, not by source
        /// lines.
        /// </summary>
        public override List<RptRoutingStockQueryGroupDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> pars = GetParams(conditions, time);
            if (null == pars || 0 == pars.Count)
            {
                pars = new List<SqlParameter>();
            }
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // Same sort whitelist check as the PO report; a rejected sort falls back to the
            // default with no direction appended.
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,\.\[\]]+$"))
            {
                sort = null;
            }
            string _defaultSort = defaultSort;
            if (false == string.IsNullOrEmpty(sort))
            {
                _defaultSort = sort;
            }

            // The filter sits inside ret and reads det after grouping, so it can compare grouped
            // columns such as total_routing_qty or stock_qty.
            string sqlMain = string.Format(@"set ARITHABORT ON;  {0}, ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ", sql, _defaultSort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
			List<RptRoutingStockQueryGroupDTO> res = Repository.QueryReadUncommitted<RptRoutingStockQueryGroupDTO>(sqlMain, pars.ToArray()).ToList();
            DtbHanddler(res, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return res;
        }

        /// <summary>
        /// Builds the total row the same way as the PO report, fed by this service's grouped sums.
        /// </summary>
        public override ReportSumDTO<RptRoutingStockQueryGroupDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptRoutingStockQueryGroupDTO> res = new ReportSumDTO<RptRoutingStockQueryGroupDTO>();
            DataTable dtbSum = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (null != dtbSum && dtbSum.Rows.Count > 0)
            {
                DataRow sumRow = dtbSum.Rows[0];
                res.total = sumRow["total"].TryInt();
                // 变量总和
                SyncPropertyValue(res.row, sumRow);
                res.row.level = 0;
            }
            res.time = DateTime.Now;
            return res;
        }

        /// <summary>
        /// 求和查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rebuilds the full grouped CTE, including the correlated stock subquery, so the count
            // and sums cover every group that survives the filter.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            // The time is null again, so for an endDate of today or later the sums use 23:59:59 of
            // that day.
            List<SqlParameter> pars = GetParams(conditions, null);
            if (null == pars || 0 == pars.Count)
            {
                pars = new List<SqlParameter>();
            }
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string sqlSum = string.Format(@"set ARITHABORT ON; {0} SELECT COUNT(1) AS total {1} FROM det WHERE 1=1 {2} ;set ARITHABORT OFF  ", sql, !string.IsNullOrEmpty(sumSql) ? "," + sumSql : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            return ((DbContext)Repository).Database.SqlQueryForDatatable(sqlSum, CommandType.Text, pars.ToArray());
        }
    }

    /// <summary>
    /// 在途汇总
    /// </summary>
    public class RptRoutingStockQueryGroupDTO : BaseReportDTO
    {
		
		/// <summary>
		/// The property names repeat det's column aliases in the summary SQL, including
		/// branch_name, which is computed after grouping.
		/// </summary>
		public string branch_no { get; set; }
		public string branch_name { get; set; }
		public string item_no { get; set; }
		public string item_name { get; set; }
		public string item_barcode { get; set; }
		public string color_name { get; set; }
		public string size_name { get; set; }
		/// <summary>
		/// Amounts and quantities are nullable decimals; the shown SQL always returns diff_qty as
		/// null.
		/// </summary>
		public decimal? routing_po_qty { get; set; }
		public decimal? routing_po_amt { get; set; }
		public decimal? routing_do_qty { get; set; }
		public decimal? routing_do_amt { get; set; }
		public decimal? routing_ss_qty { get; set; }
		public decimal? routing_ss_amt { get; set; }
		public decimal? total_routing_qty { get; set; }
		public decimal? stock_qty { get; set; }
		public decimal? diff_qty { get; set; }
		public string item_clsno { get; set; }
		public string item_clsname { get; set; }
		public string item_brand { get; set; }
		public string item_brandname { get; set; }
		public string season_name { get; set; }
		public string year_no { get; set; }
		public string item_subno { get; set; }
		public string item_size { get; set; }
		public string unit_no { get; set; }
    }

    /// <summary>
    /// Adds amount columns to a grid's column list, depending on the grid flag and the operator's
    /// price rights. A grid whose operator lacks the needed right gets no amount columns from here.
    /// </summary>
    public class RptRoutingStockQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Decides the titles, the order indexes and which columns are added. The parameterless
        /// constructor leaves it null, and a null or unknown flag matches no case, so nothing is
        /// added.
        /// </summary>
        private string gridFlag;
        public RptRoutingStockQueryGridColumnCtrl() { }
        public RptRoutingStockQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }
        /// <summary>
        /// Appends to cols in place and never removes anything. All five candidate columns are
        /// built first with their titles and orderIndex, then the rights checks decide which of
        /// them go in.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The defaults equal the summary grid's values; only the PO, DO and SS cases move the
            // order, arrival and own in-transit amount columns to 9, 10 and 11.
            int ESHOP_NORMAL_AMT = 9;
            int ESHOP_BRAND_AMT = 10;
            int ESHOP_PO_TRADE_IN_AMT = 7;
            string PO_TRADE_IN_TITLE = "采购在途金额";

            int ESHOP_DO_TRADE_IN_AMT = 8;
            string DO_TRADE_IN_TITLE = "调拨在途金额";

            int ESHOP_SO_TRADE_IN_AMT = 9;
            string SO_TRADE_IN_TITLE = "批发在途金额";

            string REAL_AMT_TITLE = "订单金额";
            string ARRIVAL_AMT_TITLE = "到货金额";
            // Each detail grid gives its own in-transit amount column a generic title and places
            // it at 11, after the two amount columns. The DO grid also retitles real_amt and
            // order_amt with transfer-out and transfer-in titles.
            switch (gridFlag)
            {
                case "RptRoutingStockQueryGroup":
                    ESHOP_PO_TRADE_IN_AMT = 7;
                    PO_TRADE_IN_TITLE = "采购在途金额";

                    ESHOP_DO_TRADE_IN_AMT = 8;
                    DO_TRADE_IN_TITLE = "调拨在途金额";

                    ESHOP_SO_TRADE_IN_AMT = 9;
                    SO_TRADE_IN_TITLE = "批发在途金额";

                    REAL_AMT_TITLE = "订单金额";
                    ARRIVAL_AMT_TITLE = "到货金额";
                    break;
                case "RptRoutingStockQueryPO":
                    ESHOP_NORMAL_AMT = 9;
                    ESHOP_BRAND_AMT = 10;
                    ESHOP_PO_TRADE_IN_AMT = 11;
                    PO_TRADE_IN_TITLE = "在途金额";
                    REAL_AMT_TITLE = "订单金额";
                    ARRIVAL_AMT_TITLE = "到货金额";
                    break;
                case "RptRoutingStockQueryDO":
                    ESHOP_NORMAL_AMT = 9;
                    ESHOP_BRAND_AMT = 10;
                    ESHOP_DO_TRADE_IN_AMT = 11;
                    DO_TRADE_IN_TITLE = "在途金额";
                    REAL_AMT_TITLE = "调出金额";
                    ARRIVAL_AMT_TITLE = "调入金额";
                    break;
                case "RptRoutingStockQuerySS":
                    ESHOP_NORMAL_AMT = 9;
                    ESHOP_BRAND_AMT = 10;
                    ESHOP_SO_TRADE_IN_AMT = 11;
                    SO_TRADE_IN_TITLE = "在途金额";
                    REAL_AMT_TITLE = "订单金额";
                    ARRIVAL_AMT_TITLE = "到货金额";
                    break;
            }
            #region 成本金额
            // The real_amt column; in the PO grid it shows the PO rows' qty times valid_price.
            // None of the five amount columns is sortable ("0").
            t_sys_grid_column_setting ESHOP_NORMAL_AMT_Col = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "real_amt",
                title = REAL_AMT_TITLE,
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = ESHOP_NORMAL_AMT,
                operId = ""
            };
            // The order_amt column, which holds the arrived part in the PO rows. The summary grid
            // never receives this column or real_amt, and its DTO has no such fields.
            t_sys_grid_column_setting ESHOP_BRAND_AMT_Col = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "order_amt",
                title = ARRIVAL_AMT_TITLE,
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = ESHOP_BRAND_AMT,
                operId = ""
            };
            t_sys_grid_column_setting ESHOP_PO_TRADE_IN_AMT_Col = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "routing_po_amt",
                title = PO_TRADE_IN_TITLE,
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = ESHOP_PO_TRADE_IN_AMT,
                operId = ""
            };
            t_sys_grid_column_setting ESHOP_DO_TRADE_IN_AMT_Col = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "routing_do_amt",
                title = DO_TRADE_IN_TITLE,
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = ESHOP_DO_TRADE_IN_AMT,
                operId = ""
            };
            t_sys_grid_column_setting ESHOP_SO_TRADE_IN_AMT_Col = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "routing_ss_amt",
                title = SO_TRADE_IN_TITLE,
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = ESHOP_SO_TRADE_IN_AMT,
                operId = ""
            };
            #endregion

            // Rights are read for operId; the grant service decides which price grant types come
            // back.
            OperGrantService grantService = new OperGrantService();
            var priceRights = grantService.GetPriceRights(operId);
            // Holding ESHOP_COST_AMT_TYPE adds every amount column for the grid and returns at
            // once, so the later rights are not checked and no column is added twice.
            if (priceRights.Contains(PriceGrantType.ESHOP_COST_AMT_TYPE))
            {
                switch (gridFlag)
                {
                    case "RptRoutingStockQueryGroup":
                        cols.Add(ESHOP_PO_TRADE_IN_AMT_Col);
                        cols.Add(ESHOP_DO_TRADE_IN_AMT_Col);
                        cols.Add(ESHOP_SO_TRADE_IN_AMT_Col);
                        break;
                    case "RptRoutingStockQueryPO":
                        cols.Add(ESHOP_NORMAL_AMT_Col);
                        cols.Add(ESHOP_BRAND_AMT_Col);
                        cols.Add(ESHOP_PO_TRADE_IN_AMT_Col);
                        break;
                    case "RptRoutingStockQueryDO":
                        cols.Add(ESHOP_NORMAL_AMT_Col);
                        cols.Add(ESHOP_BRAND_AMT_Col);
                        cols.Add(ESHOP_DO_TRADE_IN_AMT_Col);
                        break;
                    case "RptRoutingStockQuerySS":
                        cols.Add(ESHOP_NORMAL_AMT_Col);
                        cols.Add(ESHOP_BRAND_AMT_Col);
                        cols.Add(ESHOP_SO_TRADE_IN_AMT_Col);
                        break;
                }
                return;
            }
            else if (priceRights.Contains(PriceGrantType.ESHOP_ON_COST_AMT_TYPE))
            {
                // Without that right, ESHOP_ON_COST_AMT_TYPE opens only the PO-side columns, and
                // the next two checks run independently for the transfer and wholesale columns.
                // For example, a summary grid whose operator holds ESHOP_ON_COST_AMT_TYPE and
                // BATCH_COST_AMT_TYPE gets routing_po_amt at 7 and routing_do_amt at 8.
                switch (gridFlag)
                {
                    case "RptRoutingStockQueryGroup":
                        cols.Add(ESHOP_PO_TRADE_IN_AMT_Col);
                        break;
                    case "RptRoutingStockQueryPO":
                        cols.Add(ESHOP_NORMAL_AMT_Col);
                        cols.Add(ESHOP_BRAND_AMT_Col);
                        cols.Add(ESHOP_PO_TRADE_IN_AMT_Col);
                        break;
                }
            }
            // BATCH_COST_AMT_TYPE opens the transfer columns for the summary and DO grids.
            if (priceRights.Contains(PriceGrantType.BATCH_COST_AMT_TYPE))
            {
                switch (gridFlag)
                {
                    case "RptRoutingStockQueryGroup":
                        cols.Add(ESHOP_DO_TRADE_IN_AMT_Col);
                        break;
                    case "RptRoutingStockQueryDO":
                        cols.Add(ESHOP_NORMAL_AMT_Col);
                        cols.Add(ESHOP_BRAND_AMT_Col);
                        cols.Add(ESHOP_DO_TRADE_IN_AMT_Col);
                        break;
                }
            }
            // ESHOP_OUT_COST_AMT_TYPE opens the wholesale columns; it is checked even when an
            // earlier right has already added other columns.
            if (priceRights.Contains(PriceGrantType.ESHOP_OUT_COST_AMT_TYPE))
            {
                switch (gridFlag)
                {
                    case "RptRoutingStockQueryGroup":
                        cols.Add(ESHOP_SO_TRADE_IN_AMT_Col);
                        break;
                    case "RptRoutingStockQuerySS":
                        cols.Add(ESHOP_NORMAL_AMT_Col);
                        cols.Add(ESHOP_BRAND_AMT_Col);
                        cols.Add(ESHOP_SO_TRADE_IN_AMT_Col);
                        break;
                }
            }

        }
    }
}
