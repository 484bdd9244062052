/*
 * Runs the stock price analysis stored procedure in its 'brand' mode, once for a page of rows and
 * once for a single summary row. GetParams turns the request's condition dictionary into the
 * filter parameters that both calls share. Query adds paging and sort parameters and maps the
 * result set onto RptStockPriceBrandDTO by column name. CreateReportSum runs the summary variant
 * through a DataTable and copies its first row into a ReportSumDTO. RptStockPriceItemDTO, declared
 * here too, holds the price-band and amount columns that the brand and class rows extend.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using System.Data.Entity;
using Newtonsoft.Json.Linq;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockPriceBrandAppService : BaseReportAppService<RptStockPriceBrandDTO>
    {
        /// <summary>
        /// The arguments are ignored and the SQL is fixed. The exec passes its arguments by
        /// position, so the order in this string, not the order GetParams adds parameters in,
        /// decides what the procedure receives. The trailing '0' asks for detail rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return "exec pr_rpt_stock_price_analysis 'brand', @branch_no, @item_no, @item_clsno, @item_brand, @branch_area, @split_saleprice, @zero_stock, @bidx, @eidx, @sort, @sort_mode, '0'";
        }
        /// <summary>
        /// Paging and sort arguments are literals (0, 0, '', '') and the last flag is '1', so only
        /// the seven parameters from GetParams have to be supplied.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "exec pr_rpt_stock_price_analysis 'brand', @branch_no, @item_no, @item_clsno, @item_brand, @branch_area, @split_saleprice, @zero_stock, 0, 0, '', '', '1'";
        }

        protected override string GetDefaultSort()
        {
            return "";
        }

        /// <summary>
        /// Always returns seven parameters. Each text filter that is present and non-blank after
        /// trimming becomes a prefix pattern; for example, branch_no " 01 " is sent as "01%". A
        /// missing key, a JSON null or a blank value sends DBNull. The time argument is not used.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // The ?? "" lets a JSON null pass the check as blank, and the value is read again
            // inside only after it proved non-blank.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty((conditions["branch_no"].ToObject<String>() ?? "").Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@branch_no", DBNull.Value));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty((conditions["item_clsno"].ToObject<String>() ?? "").Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty((conditions["item_brand"].ToObject<String>() ?? "").Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_brand", DBNull.Value));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty((conditions["item_no"].ToObject<String>() ?? "").Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@item_no", DBNull.Value));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty((conditions["branch_area"].ToObject<String>() ?? "").Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }
            else
            {
                parms.Add(new SqlParameter("@branch_area", DBNull.Value));
            }

            // Read without a ContainsKey check, so the conditions must always carry
            // split_saleprice; a missing key throws KeyNotFoundException. A JSON null is sent as
            // DBNull.
            parms.Add(new SqlParameter("@split_saleprice", conditions["split_saleprice"].ToObject<decimal?>() ?? (object)DBNull.Value));

            // Only a value that is exactly "1" after trimming turns zero_stock on; "true", "2",
            // null or a missing key all send "0".
            String zeroStock = "0";
            if (conditions.ContainsKey("zero_stock"))
            {
                String zero_stock = (conditions["zero_stock"].ToObject<String>() ?? "").Trim();
                if (zero_stock == "1")
                {
                    zeroStock = zero_stock;
                }
            }
            parms.Add(new SqlParameter("@zero_stock", zeroStock));

            return parms;
        }
        /// <summary>
        /// Reads only the first row of the summary result. row_count goes to total, and the other
        /// columns are copied onto retVal.row by SyncPropertyValue. With no rows, total and row
        /// keep their defaults, but time is still set.
        /// </summary>
        public override ReportSumDTO<RptStockPriceBrandDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = GetSumSqlString();
            var retVal = new ReportSumDTO<RptStockPriceBrandDTO>();

            var sumParams = GetParams(conditions,null);
            // Uses the repository's own connection. SqlDataAdapter.Fill opens it if it is closed
            // and closes it again afterwards.
            using (var cmd = new SqlCommand(sql, Repository.Database.Connection as SqlConnection))
            {
                cmd.Parameters.AddRange(sumParams.ToArray());
                using (var da = new SqlDataAdapter(cmd))
                {
                    using (var dt = new DataTable())
                    {
                        da.Fill(dt);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            var dr = dt.Rows[0];
                            retVal.total = dr["row_count"].TryInt();
                            SyncPropertyValue(retVal.row, dr);

                            // Assigned after SyncPropertyValue, so a level column in the result
                            // cannot change it.
                            retVal.row.level = 0;
                        }
                    }
                }
            }

            retVal.time = DateTime.Now;
            return retVal;
        }

        /// <summary>
        /// The caller's sort is sent as a parameter value rather than spliced into the SQL text,
        /// with sort_mode "asc" or "desc". Missing positions become 0, the same values the summary
        /// call sends literally. The time argument is unused.
        /// </summary>
        public override List<RptStockPriceBrandDTO> Query(int? beginPosition,
           int? endPosition,
           string sort,
           bool asc,
           Dictionary<string, JToken> conditions,
           string currentOperId,
           string currentBranchNo,
           string currentBranchTradeType,
           bool isAreaLogin,
           string currentAreaNo,
           DateTime? time)
        {
            if (string.IsNullOrEmpty(sort))
            {
                sort = GetDefaultSort();
            }

            var parms = GetParams(conditions,null);

            parms.Add(new SqlParameter("@bidx", beginPosition.HasValue ? beginPosition.Value : 0));
            parms.Add(new SqlParameter("@eidx", endPosition.HasValue ? endPosition.Value : 0));
            parms.Add(new SqlParameter("@sort", sort));
            parms.Add(new SqlParameter("@sort_mode", asc ? "asc" : "desc"));

            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                isAreaLogin, currentAreaNo);

            var qresult = Repository.Database.SqlQuery<RptStockPriceBrandDTO>(sql, parms.ToArray());

            // SqlQuery is deferred; ToList runs the procedure and materialises every row of the
            // page.
            var all = qresult.ToList();
            return all;
        }
    }
    /// <summary>
    /// Row shape of the 'item' report and base of the brand and class rows; its properties are
    /// bound by name to the procedure's result columns.
    /// </summary>
    public class RptStockPriceItemDTO : BaseReportDTO
    {
        public String price_range   {get;set;}
        public decimal? stock_qty   {get;set;}
        public decimal? cost_amt    {get;set;}
        public decimal? sale_amt    {get;set;}
        public decimal? stock_qty_rate   {get;set;}
        public decimal? cost_amt_rate    {get;set;}
    }
}
