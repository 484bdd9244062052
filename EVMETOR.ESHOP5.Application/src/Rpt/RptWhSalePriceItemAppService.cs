/*
 * Runs a wholesale price analysis for single items by calling the same stored procedure with
 * 'rpt_item' as its first argument, then reads from ##RptWhSalePriceAnalysis in the same command.
 * GetSPParams prepares nine condition arguments. CreateReportSum and Query each append the page
 * and sum arguments before composing the exec plus a CTE-based select. CreateReportSum yields a
 * filtered row count and three sums. Query yields a single numbered, ordered page of
 * RptWhSalePriceItemDTO rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
	/// <summary>
	/// 单品批发价分析应用层类
	/// </summary>

	public class RptWhSalePriceItemAppService : BaseReportAppService<RptWhSalePriceItemDTO>
	{
        /// <summary>
        /// Reads the branch, price split and amount columns without the category columns of the
        /// class report; flow_id stays in the list for the default ordering.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"select branch_no, branch_name, col_split, sale_amt, sale_qty,
avg_profit_amt, sale_amt_rate, sale_qty_rate, avg_profit_amt_rate, profit_rate,
flow_id 
from ##RptWhSalePriceAnalysis";
            return sql;
        }
        protected override string GetSumSqlString()
        {
            return "sum(sale_amt) as sale_amt, sum(sale_qty) as sale_qty, sum(avg_profit_amt) as avg_profit_amt";
        }
        protected override string GetDefaultSort()
        {
            return "flow_id";
        }
        /// <summary>
        /// The twelve named parameters must all be in the command. Three of them come from the
        /// caller methods rather than GetSPParams.
        /// </summary>
        protected override string GetSPSqlString()
        {
            return @"exec pr_rpt_whitem_prcspt_analyse 'rpt_item',@branch_area,@branch_no,@oper_id,@dt_begin,@dt_end,@split_saleprice,@item_clsno,@item_brand,@item_no,@sumFlag,@beginPosition,@endPosition";
        }

        /// <summary>
        /// Each call adds all nine arguments, with DBNull.Value standing for an absent or blank
        /// text condition, so the exec statement always finds every name it uses.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parames = new List<SqlParameter>();

            DateTime lastTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime queryDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A beginDate that is missing, blank or null keeps the 1900 default. Otherwise its
            // date part is sent as yyyy-MM-dd.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                {
                    lastTime = beginDate??new DateTime(1900, 1, 1, 0, 0, 0);
                }
            }
            parames.Add(new SqlParameter("@dt_begin", lastTime.ToString("yyyy-MM-dd")));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    // An end date on or after today switches to time when one is given. Otherwise
                    // the end is pushed to 23:59:59 of that day before formatting, and the 9999
                    // default stays when no end date exists.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        queryDate = time.Value;
                    }
                    else
                    {
                        queryDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parames.Add(new SqlParameter("@dt_end", queryDate.ToString("yyyy-MM-dd")));
            // Branch, class, brand, item and area codes are all prefix-matched after trimming, so
            // "A1" is sent as "A1%".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parames.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parames.Add(new SqlParameter("@branch_no", DBNull.Value));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parames.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parames.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                parames.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parames.Add(new SqlParameter("@item_brand", DBNull.Value));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parames.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parames.Add(new SqlParameter("@item_no", DBNull.Value));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                parames.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parames.Add(new SqlParameter("@branch_area", DBNull.Value));
            }
            parames.Add(new SqlParameter("@oper_id", currentOperId));
            // Reading split_saleprice through the indexer needs the key to exist; a null value
            // becomes DBNull.Value.
            parames.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<decimal?>() ?? (object)DBNull.Value));
            return parames;
        }
       
        public override ReportSumDTO<RptWhSalePriceItemDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptWhSalePriceItemDTO> result = new ReportSumDTO<RptWhSalePriceItemDTO>();
            string spSql = GetSPSqlString();
            List<SqlParameter> parameters = GetSPParams(conditions, null, currentOperId, currentBranchNo,isAreaLogin,currentAreaNo);
            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            parameters.Add(new SqlParameter("@beginPosition", DBNull.Value));
            parameters.Add(new SqlParameter("@endPosition", DBNull.Value));
            parameters.Add(new SqlParameter("@sumFlag", 1));


            string sql = GetSqlString(conditions, currentOperId, currentBranchNo,currentBranchTradeType,isAreaLogin,currentAreaNo);
            string sumQuerySql = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            // A semicolon joins the exec and the WITH statement so they run as one command. The
            // sum list gets its leading comma only when it is non-empty.
            string sqlWithSum = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}"
                , spSql, sql, (!string.IsNullOrEmpty(sumQuerySql) ? "," + sumQuerySql : ""), !string.IsNullOrEmpty(filter) ? string.Format(@"AND {0}", filter) : "");

            using (SqlCommand cmd = new SqlCommand(sqlWithSum, ((DbContext)this.Repository).Database.Connection as SqlConnection))
            {
                cmd.Parameters.AddRange(parameters.ToArray());
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    using (DataTable dt = new DataTable())
                    {
                        da.Fill(dt);
                        // A result without rows leaves total and row at the defaults of the new
                        // ReportSumDTO; result.time is still set below.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            DataRow dr = dt.Rows[0];
                            result.total = SIConverter.TryInt(dr["total"]);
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
        /// Fetches one page of item rows; sort, filter and the page bounds shape the ROW_NUMBER
        /// query built below.
        /// </summary>
        public override List<RptWhSalePriceItemDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo, DateTime? time)
        {

            string spSql = GetSPSqlString();
            List<SqlParameter> parameters = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            // Given bounds are sent to the procedure as decimal text, so 41 becomes "41"; a null
            // bound becomes "0".
            parameters.Add(new SqlParameter("@beginPosition", beginPosition == null ? "0":""+beginPosition.Value));
            parameters.Add(new SqlParameter("@endPosition", endPosition == null ? "0" : "" + endPosition.Value));
            parameters.Add(new SqlParameter("@sumFlag", DBNull.Value));


            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string querySort = defaultSort;
            // The sort column is written into the SQL text, so only a bare identifier is accepted;
            // anything else uses flow_id.
            if (!string.IsNullOrEmpty(sort) && sort.All(c => char.IsLetterOrDigit(c) || c == '_'))
                querySort = sort;
            // Rows are numbered after filtering, so beginPosition 1 and endPosition 20 return the
            // first twenty filtered rows in sort order. A null bound drops its rn condition.
            string sqlWithPaging = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}"
                , spSql, sql, querySort, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format(@"AND {0}", filter) : "", beginPosition != null ? string.Format(@" AND rn >= {0}", beginPosition.Value) : "", endPosition != null ? string.Format(@" AND rn <= {0}", endPosition.Value) : "");

            // Result column names are matched to RptWhSalePriceItemDTO properties, and ToList
            // executes the query.
            DbRawSqlQuery<RptWhSalePriceItemDTO> dataArray = ((DbContext)this.Repository).Database.SqlQuery<RptWhSalePriceItemDTO>(sqlWithPaging, parameters.ToArray());
            List<RptWhSalePriceItemDTO> dt = dataArray.ToList();
            return dt;
        }
	}

    /// <summary>
    /// Row for the single-item price analysis: the price split label plus nullable amounts,
    /// quantity, average profit and their rates.
    /// </summary>
    public class RptSalePriceItemDTO : BaseReportDTO
    {
        public string col_split { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? sale_qty { get; set; }

        public decimal? avg_profit_amt { get; set; }
        public decimal? sale_amt_rate { get; set; }
        public decimal? sale_qty_rate { get; set; }
        public decimal? avg_profit_amt_rate { get; set; }
        public decimal? profit_rate { get; set; }
    }

    /// <summary>
    /// Adds the branch columns that the item select returns.
    /// </summary>
    public class RptWhSalePriceItemDTO : RptSalePriceItemDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
