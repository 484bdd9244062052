/*
 * Produces the sale-price analysis report grouped by brand, both as a paged list of rows and as a
 * one-row total. Each query runs as a single SQL batch. The batch first executes the analysis
 * stored procedure in 'rpt_itembrand' mode, with filter parameters built by GetSPParams. It then
 * reads the global temporary table ##RptSalePriceAnalysis through the select from GetSqlString.
 * Query wraps that select in CTEs that number, filter and slice the rows, while CreateReportSum
 * wraps it in a count plus the sums from GetSumSqlString. The exec must stay at the head of the
 * same batch, because the select reads the table that exec has just filled.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 售价分析-按品牌
    /// </summary>
    public class RptSalePriceBrandAppService : BaseReportAppService<RptSalePriceBrandDTO>
    {
        /// <summary>
        /// Reads the procedure's output from the shared global temp table and renames item_clsno
        /// and item_clsname to item_brand and item_brandname, so the columns bind by name to the
        /// brand DTO's properties. None of the arguments affect the text: filtering happens in the
        /// procedure parameters and in the outer query built by Query.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"
                select item_clsno as item_brand, item_clsname as item_brandname, col_split, sale_amt, sale_qty, avg_profit_amt, sale_amt_rate, sale_qty_rate, avg_profit_amt_rate, profit_rate, flow_id from ##RptSalePriceAnalysis  
                ";
            return sql;
        }

        /// <summary>
        /// flow_id is the fallback ORDER BY column for ROW_NUMBER in Query when the caller gives no
        /// sort, or gives one that fails the name check.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_id";
        }

        /// <summary>
        /// Appended after COUNT(1) in CreateReportSum, so the total row also carries the summed
        /// sale amount, quantity and average profit. The rate columns are not part of the total
        /// query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return " sum(sale_amt)sale_amt, sum(sale_qty)sale_qty, sum(avg_profit_amt)avg_profit_amt ";
        }

        protected override string GetSPSqlString()
        {
            // The quoted first argument selects the brand grouping. Every @ placeholder needs a
            // matching parameter: GetSPParams supplies all but @sumFlag, @beginPosition and
            // @endPosition, which Query and CreateReportSum add themselves.
            string sql = @" Exec pr_rpt_item_prcspt_analyse 'rpt_itembrand',@branch_area,@branch_no,@oper_id,@dt_begin,@dt_end,@split_saleprice,@item_clsno,@item_brand,@item_no,@year_no,@season_id,@pricef_id,@age_id,@sumFlag,@beginPosition,@endPosition ";
            return sql;
        }


        protected override List<SqlParameter> GetSPParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // A new list of new parameters is built on every call. This matters because an
            // SqlParameter can belong to only one command's collection, and both callers append to
            // the list they receive.
            List<SqlParameter> spParams = new List<SqlParameter>();
            DateTime beginDate, endDate;

            // Open-ended defaults: without a usable begin date the range starts at 1900-01-01, and
            // without an end date it runs to 9999-01-01.
            beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Only a value that converts to a date replaces the default; a token that converts
                // to null leaves 1900-01-01 in place.
                var date = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }
            }

            // Sent as a yyyy-MM-dd string, so only the day reaches the procedure.
            spParams.Add(new SqlParameter("@dt_begin", beginDate.ToString("yyyy-MM-dd")));

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<Nullable<DateTime>>();
                if (date.HasValue)
                {
                    //当结束日期是今天则用当前时间进行查询
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Reached only when the end date is today or later and a time was
                        // supplied. Query and CreateReportSum both pass null for time, so from
                        // them this branch does not run.
                        endDate = time.Value;
                    }
                    else
                    {
                        // Moves the chosen day to 23:59:59 on that same day.
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // The yyyy-MM-dd format keeps only the day, so @dt_end carries just the date whichever
            // branch above ran.
            spParams.Add(new SqlParameter("@dt_end", endDate.ToString("yyyy-MM-dd")));

            //branch_no
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A non-blank branch number is trimmed and given a trailing % wildcard, so " 01 "
                // becomes "01%"; a blank or missing value sends DBNull. The item class, brand,
                // item number and area filters below follow the same rule.
                spParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@branch_no", System.DBNull.Value));
            }

            //item_clsno
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@item_clsno", System.DBNull.Value));
            }

            //item_brand
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@item_brand", System.DBNull.Value));
            }

            //item_no
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@item_no", System.DBNull.Value));
            }

            //branch_area
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                spParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                spParams.Add(new SqlParameter("@branch_area", System.DBNull.Value));
            }

            spParams.Add(new SqlParameter("@oper_id", currentOperId));
            // The key is read without a ContainsKey check, so conditions must contain
            // split_saleprice or the indexer throws KeyNotFoundException. A value that is present
            // but null is sent as DBNull.
            spParams.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<Nullable<decimal>>() ?? (object)System.DBNull.Value));

            string strCondition = string.Empty;
            //year_no
            if (conditions.ContainsKey("year_no"))
            {
                // Unlike the filters above, these four are sent as the token's trimmed text with
                // no wildcard, and a missing key sends an empty string rather than DBNull.
                strCondition = conditions["year_no"].ToString().Trim();
            }
            spParams.Add(new SqlParameter("@year_no", strCondition));

            //season_id
            strCondition = string.Empty;
            if (conditions.ContainsKey("season_id"))
            {
                strCondition = conditions["season_id"].ToString().Trim();
            }
            spParams.Add(new SqlParameter("@season_id", strCondition));

            //pricefea_id
            strCondition = string.Empty;
            if (conditions.ContainsKey("pricefea_id"))
            {
                strCondition = conditions["pricefea_id"].ToString().Trim();
            }
            // The condition key pricefea_id feeds the @pricef_id parameter.
            spParams.Add(new SqlParameter("@pricef_id", strCondition));

            //age_id
            strCondition = string.Empty;
            if (conditions.ContainsKey("age_id"))
            {
                strCondition = conditions["age_id"].ToString().Trim();
            }
            spParams.Add(new SqlParameter("@age_id", strCondition));

            return spParams;
        }

        public override List<RptSalePriceBrandDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            #region 
            var sql = this.GetSPSqlString();
            // Passing null for time means the end date always follows the whole-day rule in
            // GetSPParams.
            var spParams = this.GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // The procedure receives the window bounds as strings, with "0" for an absent bound.
            // The same bounds also limit rn in the outer query below.
            spParams.Add(new SqlParameter("@beginPosition", beginPosition == null ? "0" : beginPosition.Value.ToString()));
            spParams.Add(new SqlParameter("@endPosition", endPosition == null ? "0" : endPosition.Value.ToString()));
            // sumFlag is DBNull for the row list, whereas CreateReportSum sends 1 with null
            // positions.
            spParams.Add(new SqlParameter("@sumFlag", System.DBNull.Value)); 
            #endregion

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var newQueryParams = GetParams(conditions, time);

            var defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The caller's filter passes through SafeFilter and is then spliced into the SQL
                // text as an AND clause, not bound as a parameter.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string sortstr = defaultSort;
            // A sort is used as written only if it consists of word characters and dots, since it
            // goes straight into ORDER BY. Anything else, such as "sale_amt desc", falls back to
            // flow_id.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w.]+$"))
            {
                sortstr = sort;
            }

            // Example: sort "sale_amt", asc false and positions 1 and 20 give ORDER BY sale_amt
            // DESC with AND rn >= 1 AND rn <= 20, returning rows 1 to 20. A direction is written
            // whenever sort is non-empty, so a rejected sort still applies ASC or DESC to flow_id,
            // while an empty sort orders flow_id ascending. The filter sits inside ret before
            // numbering, so rn counts only matching rows.
            var fullSql = string.Format("{0}; WITH det AS({1}), "
                    + "ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) "
                    + "SELECT * FROM ret WHERE 1=1  {5} {6}",
                                        sql,
                                        sqlString,
                                        sortstr,
                                        !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                                        !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                                        beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                                        endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                                    );
            // Sends the exec and the CTE select as one batch with every parameter. Columns bind to
            // DTO properties by name, and ToList runs the query immediately.
            var d = base.Repository.Database.SqlQuery<RptSalePriceBrandDTO>(fullSql, spParams.ToArray());
            var rtnList = d.ToList();
            return rtnList;
        }


        public override ReportSumDTO<RptSalePriceBrandDTO> CreateReportSum
            (Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptSalePriceBrandDTO> rtn = new ReportSumDTO<RptSalePriceBrandDTO>();

            #region 
            var sql = this.GetSPSqlString();
            // Builds the same parameters as Query, with the same null time and therefore the same
            // whole-day end date.
            var spParams = this.GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // The totals run sends null positions and sumFlag 1, so the procedure is not asked for
            // a window.
            spParams.Add(new SqlParameter("@beginPosition", System.DBNull.Value));
            spParams.Add(new SqlParameter("@endPosition", System.DBNull.Value));
            spParams.Add(new SqlParameter("@sumFlag", 1)); 
            #endregion

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumSqlString = GetSumSqlString();

            //获取过滤条件
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Example result: "Exec ...; WITH det AS(select ...) SELECT COUNT(1) AS total ,
            // sum(sale_amt)sale_amt, ... FROM det WHERE 1=1 AND <filter>". An aggregate without
            // GROUP BY returns exactly one row even when nothing matches, giving a total of 0 and
            // NULL sums.
            var newtSql = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}", sql, sqlString,
                !string.IsNullOrEmpty(sumSqlString) ? "," + sumSqlString : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // Uses the repository's connection directly. SqlDataAdapter.Fill opens the connection
            // if it is closed and closes it again afterwards, but leaves an already open
            // connection open.
            var cmd = new SqlCommand(newtSql, this.Repository.Database.Connection as SqlConnection);
            cmd.Parameters.AddRange(spParams.ToArray());
            var dt = new DataTable();
            var da = new SqlDataAdapter(cmd);
            da.Fill(dt);

            //获取数据
            if (dt != null && dt.Rows.Count > 0)
            {
                //框架统一: 查询与查询统计，写入同一张临时表，直接使用查询统计的值即可
                var rowSum = dt.Rows[0];
                // total comes from TryInt on the count column. The same row is handed to
                // SyncPropertyValue to fill rtn.row, whose level is then set to 0.
                rtn.total = SIConverter.TryInt(rowSum["total"]);
                this.SyncPropertyValue(rtn.row, rowSum);
                rtn.row.level = 0;
            }

            // The timestamp is taken on the application side after the query, whether or not any
            // row came back.
            rtn.time = DateTime.Now;
            return rtn;
        }
    }
}
