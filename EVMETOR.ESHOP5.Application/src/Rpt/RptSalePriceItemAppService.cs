/*
 * Produces a sale-price analysis report. It runs the stored procedure pr_rpt_item_prcspt_analyse
 * and then reads ##RptSalePriceAnalysis in the same SQL batch. Query and CreateReportSum both
 * start from GetSPParams and add @beginPosition, @endPosition and @sumFlag, which the EXEC string
 * also names. Each then wraps GetSqlString's select in a CTE named det: Query numbers and pages
 * the rows, and CreateReportSum counts them and adds GetSumSqlString's totals. Because the EXEC
 * and the select go out as one command, the select reads the temporary table as the procedure call
 * leaves it.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Rpt
{

    public class RptSalePriceItemAppService : BaseReportAppService<RptSalePriceItemDTO>
    {
		
        /// <summary>
        /// All arguments are ignored. The result becomes the inner CTE det in both Query and
        /// CreateReportSum, so any column used for sorting, filtering or summing must appear in
        /// this select list.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string baseSql = @"
                select col_split, sale_amt, sale_qty, avg_profit_amt, sale_amt_rate, sale_qty_rate, avg_profit_amt_rate, profit_rate, flow_id from ##RptSalePriceAnalysis  
                ";

            return baseSql;
        }

        /// <summary>
        /// This is the ORDER BY column Query falls back to when the caller's sort is empty or fails
        /// the identifier check.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_id";
        }

        /// <summary>
        /// CreateReportSum appends this after COUNT(1) with a leading comma. Only the amount,
        /// quantity and avg_profit_amt columns are totalled; the rate columns get no summary value.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var sumSql = " sum(sale_amt)sale_amt, sum(sale_qty)sale_qty, sum(avg_profit_amt)avg_profit_amt ";

            return sumSql;
        }


        protected override string GetSPSqlString()
        {
            var sql = " Exec pr_rpt_item_prcspt_analyse 'rpt_item',@branch_area,@branch_no,@oper_id,@dt_begin,@dt_end,@split_saleprice,@item_clsno,@item_brand,@item_no,@year_no,@season_id,@pricef_id,@age_id,@sumFlag,@beginPosition,@endPosition ";
            return sql;
        }

         /// <summary>
         /// Converts the JSON conditions into the procedure's parameters. The time argument only
         /// matters for an end date of today or later, and both callers here pass null.
         /// </summary>
         protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var paramList = new List<SqlParameter>();

            // These defaults apply when a date key is missing, blank or does not convert, so the
            // procedure always gets both dates.
            DateTime beginTime = new DateTime(1900, 01, 01);
            DateTime endTime = new DateTime(9999, 01, 01);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? v = conditions["beginDate"].ToObject<DateTime?>();
                if (v.HasValue)
                {
                    beginTime = v.Value;
                }
            }
            paramList.Add(new SqlParameter("@dt_begin", beginTime.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? v = conditions["endDate"].ToObject<DateTime?>();
                if (v.HasValue)
                {
                    // The end becomes the supplied time only when the end date is today or later
                    // and a time was given. With the null time both callers pass, the else branch
                    // always runs.
                    if (DateTime.Compare(v.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {                    
                        endTime = time.Value;
                    }
                    else
                    {
                        // Pushes the end to the last second of that day, e.g. midnight becomes
                        // 23:59:59 on the same day. The "yyyy-MM-dd" formatting below still sends
                        // only the date part.
                        endTime = v.Value.AddHours(23).AddMinutes(59).AddSeconds(59);              
                    }
                }

            }
            // Both dates go out as date-only strings, so no time of day reaches the procedure.
            paramList.Add(new SqlParameter("@dt_end", endTime.ToString("yyyy-MM-dd")));

            //网点
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is trimmed and given a trailing %, e.g. "01 " becomes "01%". A missing
                // or blank key sends DBNull instead; the filters below follow the same pattern.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));               
            }
            else { paramList.Add(new SqlParameter("@branch_no", System.DBNull.Value)); }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
             
            }
            else { paramList.Add(new SqlParameter("@item_clsno", System.DBNull.Value)); }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
               
            }
            else { paramList.Add(new SqlParameter("@item_brand", System.DBNull.Value)); }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else { paramList.Add(new SqlParameter("@item_no", System.DBNull.Value)); }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            else { paramList.Add(new SqlParameter("@branch_area", System.DBNull.Value)); }
            // The operator id is always sent, whatever the conditions hold.
            paramList.Add(new SqlParameter("@oper_id", currentOperId));
            // The key is read without a ContainsKey check, so split_saleprice must be present in
            // conditions or a KeyNotFoundException is thrown. A null value is sent as DBNull.
            paramList.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<decimal?>() ?? (object)DBNull.Value));

            // Unlike the filters above, these four keys send an empty string, not DBNull, when
            // missing. They also read the token with JToken.ToString() rather than
            // ToObject<string>().
            string value = string.Empty;
            if (conditions.ContainsKey("year_no"))
            {
                value = conditions["year_no"].ToString().Trim();
            }
            paramList.Add(new SqlParameter("@year_no", value));

            value = string.Empty;
            if (conditions.ContainsKey("season_id"))
            {
                value = conditions["season_id"].ToString().Trim();
            }
            paramList.Add(new SqlParameter("@season_id", value));

            value = string.Empty;
            // The condition key pricefea_id feeds the procedure parameter @pricef_id.
            if (conditions.ContainsKey("pricefea_id"))
            {
                value = conditions["pricefea_id"].ToString().Trim();
            }
            paramList.Add(new SqlParameter("@pricef_id", value));

            value = string.Empty;
            if (conditions.ContainsKey("age_id"))
            {
                value = conditions["age_id"].ToString().Trim();
            }
            paramList.Add(new SqlParameter("@age_id", value));
            return paramList;
            
        }

        /// <summary>
        /// Returns one page of rows, where beginPosition and endPosition are inclusive ROW_NUMBER
        /// values (rn).
        /// </summary>
        public override List<RptSalePriceItemDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
           
            var sql = GetSPSqlString();
            var paramList = GetSPParams(conditions,null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("没有存储过程",Message.ArgNull);
            }

            // A null position is sent to the procedure as "0", and the matching rn bound is left
            // out of the outer select, so that side of the range is open.
            paramList.Add(new SqlParameter("@beginPosition", beginPosition == null ? "0" : beginPosition.Value.ToString()));
            paramList.Add(new SqlParameter("@endPosition", endPosition == null ? "0" : endPosition.Value.ToString()));

            // A NULL @sumFlag marks the detail call; CreateReportSum sends 1.
            paramList.Add(new SqlParameter("@sumFlag", DBNull.Value));
            var baseSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            GetParams(conditions, time);

            var defaultSort = GetDefaultSort();

            var filter = string.Empty;
             if (conditions.ContainsKey("filter"))
            {
                // The filter text goes through SafeFilter and is spliced into the CTE's WHERE as
                // "AND {filter}".
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(baseSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            //排序      
            var realSort = defaultSort;
            // Only word characters, dots and commas pass, e.g. "sale_amt" or "sale_amt,flow_id".
            // Anything else, such as "sale_amt desc", falls back to flow_id. ASC/DESC is still
            // appended whenever sort is non-empty.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\.,]+$"))
            {
                realSort = sort;
            }

            // For example, sort "sale_amt", asc false and positions 11 and 20 give "ORDER BY
            // sale_amt DESC" and "AND rn >= 11 AND rn <= 20", i.e. ten rows.
            string testSql = string.Format(
                    @"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                    sql,//0
                    baseSql,//1
                    realSort,//2
                    string.IsNullOrEmpty(sort) ? "" : (asc ? "ASC" : "DESC"),//3
                    string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter),//4
                    beginPosition == null ? "" : string.Format(" AND rn >= {0}", beginPosition.Value),//5
                    endPosition == null ? "" : string.Format(" AND rn <= {0}", endPosition.Value)//6
                    );

            // Entity Framework maps result columns to RptSalePriceItemDTO properties by name,
            // including the rn column that ROW_NUMBER adds.
            var q = Repository.Database.SqlQuery<RptSalePriceItemDTO>(testSql, paramList.ToArray());
            var ret = q.ToList();
            return ret;
        }

        /// <summary>
        /// Returns the row count and column totals over the same filtered set that Query pages
        /// through.
        /// </summary>
        public override ReportSumDTO<RptSalePriceItemDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var ret = new ReportSumDTO<RptSalePriceItemDTO>();
            var sql = GetSPSqlString(); 
            var paramList = GetSPParams(conditions,null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("没有存储过程" , Message.ArgNull);
            }
            // Here the positions are NULL and @sumFlag is 1, unlike Query's "0"/"0" and NULL.
            paramList.Add(new SqlParameter("@beginPosition", DBNull.Value));
            paramList.Add(new SqlParameter("@endPosition", DBNull.Value));
            paramList.Add(new SqlParameter("@sumFlag", 1));
            //默认sql
            var baseSql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            //sum sql
            var sumSql = GetSumSqlString();

            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(baseSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // With no filter this yields "EXEC ...; WITH det AS(select ...) SELECT COUNT(1) AS
            // total , sum(sale_amt)sale_amt, ... FROM det WHERE 1=1", a single aggregate row.
            string testSql = string.Format(
                    @"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                    sql,//0
                    baseSql,//1
                    string.IsNullOrEmpty(sumSql)?"": "," + sumSql,//2
                    string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter)//3
                    );

            // The command reuses the repository's connection. SqlDataAdapter.Fill opens it if it
            // is closed and closes it again afterwards.
            var cmd = new SqlCommand(testSql, Repository.Database.Connection as SqlConnection);
            cmd.Parameters.AddRange(paramList.ToArray());

            var dt = new DataTable();
            var adp = new SqlDataAdapter(cmd);
            adp.Fill(dt);
            // The aggregate select yields one row, and both the count and the totals are read from
            // it.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                //统计行数和统计值
                ret.total = dr["total"].TryInt();
    
                //统计值
                SyncPropertyValue(ret.row,dr);
                // The summary row gets level 0.
                ret.row.level = 0;
            }
            // The timestamp is set even when no row came back.
            ret.time = DateTime.Now;

            return ret;
        }


    }
}
