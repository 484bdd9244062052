/*
 * Runs the stock price analysis procedure grouped by class ('cls' mode). Query fetches a sorted
 * page of rows, and CreateReportSum fetches the single summary row. Both build their filters
 * through GetParams from the same condition dictionary, so the two calls see identical filters.
 * Query maps result columns by name onto RptStockPriceClassDTO. CreateReportSum reads the first
 * row of a DataTable into a ReportSumDTO.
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
    public class RptStockPriceClassAppService : BaseReportAppService<RptStockPriceClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return "exec pr_rpt_stock_price_analysis 'cls', @branch_no, @item_no, @item_clsno, @item_brand, @branch_area, @split_saleprice, @zero_stock, @bidx, @eidx, @sort, @sort_mode, '0'";
        }
        /// <summary>
        /// The summary variant fixes paging and sort to 0, 0, '', '' and sets the last flag to '1',
        /// so it needs only the seven parameters from GetParams.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "exec pr_rpt_stock_price_analysis 'cls', @branch_no, @item_no, @item_clsno, @item_brand, @branch_area, @split_saleprice, @zero_stock, 0, 0, '', '', '1'";
        }

        protected override string GetDefaultSort()
        {
            return "";
        }

        /// <summary>
        /// Five text filters are sent as prefix patterns when they are non-blank after trimming
        /// (item_clsno "03 " becomes "03%") and as DBNull otherwise. split_saleprice and zero_stock
        /// always follow, for seven parameters in all. The time argument is unused.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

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
            
            // Indexed without a ContainsKey check, so a condition set lacking split_saleprice
            // throws KeyNotFoundException; a JSON null is sent as DBNull.
            parms.Add(new SqlParameter("@split_saleprice", (object)conditions["split_saleprice"].ToObject<decimal?>() ?? DBNull.Value));

            // Defaults to "0"; only a trimmed value of exactly "1" is passed through.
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
        /// Only the first result row is read: row_count goes into total and the remaining columns
        /// are copied onto row. An empty result leaves both at their defaults while time is still
        /// stamped.
        /// </summary>
        public override ReportSumDTO<RptStockPriceClassDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = GetSumSqlString();
            var retVal = new ReportSumDTO<RptStockPriceClassDTO>();

            var sumParams = GetParams(conditions, null);
            // Borrows the repository connection; Fill opens it when closed and restores the closed
            // state afterwards.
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

                            // Set after SyncPropertyValue, so the summary row's level is 0
                            // whatever the result held.
                            retVal.row.level = 0;
                        }
                    }
                }
            }

            retVal.time = DateTime.Now;
            return retVal;
        }

        /// <summary>
        /// A null or empty sort falls back to the empty default, and null begin and end positions
        /// become 0. Rows are materialised by ToList, since SqlQuery defers execution. The time
        /// argument is unused.
        /// </summary>
        public override List<RptStockPriceClassDTO> Query(int? beginPosition,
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

            var parms = GetParams(conditions, null);

            parms.Add(new SqlParameter("@bidx", beginPosition.HasValue ? beginPosition.Value : 0));
            parms.Add(new SqlParameter("@eidx", endPosition.HasValue ? endPosition.Value : 0));
            parms.Add(new SqlParameter("@sort", sort));
            parms.Add(new SqlParameter("@sort_mode", asc ? "asc" : "desc"));

            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType,
                isAreaLogin, currentAreaNo);

            var qresult = Repository.Database.SqlQuery<RptStockPriceClassDTO>(sql, parms.ToArray());

            var all = qresult.ToList();
            return all;
        }
    }
}
