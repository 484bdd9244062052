/*
 * Runs the stock price analysis procedure per item ('item' mode) and returns rows as
 * RptStockPriceItemDTO. GetParams builds the filter set once per call for both paths. Query
 * appends paging and sort parameters and lets the data context map columns by name.
 * CreateReportSum runs the summary form through a SqlDataAdapter and copies its first row into the
 * returned ReportSumDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockPriceItemAppService : BaseReportAppService<RptStockPriceItemDTO>
    {
        protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return "exec pr_rpt_stock_price_analysis 'item', @branch_no, @item_no, @item_clsno, @item_brand, @branch_area, @split_saleprice, @zero_stock, @bidx, @eidx, @sort, @sort_mode, '0'";
        }
        /// <summary>
        /// Summary form: literal 0, 0, '', '' replace paging and sort, and '1' as the last argument
        /// selects the totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "exec pr_rpt_stock_price_analysis 'item', @branch_no, @item_no, @item_clsno, @item_brand, @branch_area, @split_saleprice, @zero_stock, 0, 0, '', '', '1'";
        }

        protected override string GetDefaultSort()
        {
            return "";
        }

        /// <summary>
        /// Seven parameters come back every time. branch_no, item_clsno, item_brand, item_no and
        /// branch_area are trimmed and get a trailing "%" when non-blank (item_no "A1" becomes
        /// "A1%"); otherwise they go as DBNull. The time argument is ignored.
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

            // split_saleprice is required in the dictionary, since a missing key throws
            // KeyNotFoundException; a JSON null maps to DBNull.
            parms.Add(new SqlParameter("@split_saleprice", (object)conditions["split_saleprice"].ToObject<decimal?>() ?? DBNull.Value));

            // Anything other than a trimmed "1", including a missing key, sends "0".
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
        /// One row is expected: total comes from its row_count column and the other columns are
        /// copied onto row. If no row returns, both stay at their defaults, and time is set either
        /// way.
        /// </summary>
        public override ReportSumDTO<RptStockPriceItemDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = GetSumSqlString();
            var retVal = new ReportSumDTO<RptStockPriceItemDTO>();

            var sumParams = GetParams(conditions, null);
            // The repository's connection is reused; Fill opens and then closes it when it starts
            // closed.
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

                            // Overwrites any level that SyncPropertyValue may have copied, so the
                            // totals row is always level 0.
                            retVal.row.level = 0;
                        }
                    }
                }
            }

            retVal.time = DateTime.Now;
            return retVal;
        }

        /// <summary>
        /// Null positions become 0, an empty sort takes the empty default, and the sort text
        /// travels as a parameter. ToList forces the deferred SqlQuery to execute. The time
        /// argument is not used.
        /// </summary>
        public override List<RptStockPriceItemDTO> Query(int? beginPosition,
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

            var qresult = Repository.Database.SqlQuery<RptStockPriceItemDTO>(sql, parms.ToArray());

            var all = qresult.ToList();
            return all;
        }
    }
}
