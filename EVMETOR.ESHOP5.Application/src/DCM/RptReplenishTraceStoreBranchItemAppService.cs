/*
 * Builds the filter parameters and the aggregate column list for the store-by-item replenishment
 * trace report, whose rows are RptReplenishTraceStoreBranchItemDTO objects handled through
 * BaseReportAppService. GetParams turns the request's JSON conditions into SqlParameter values. It
 * adds a parameter only when its key exists and its trimmed value is not empty, so an omitted
 * filter yields no parameter at all. The end date is widened to cover its whole day. Every text
 * filter except season_id becomes a prefix pattern.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 按店别-商品
    /// </summary>
    public partial class RptReplenishTraceStoreBranchItemAppService : BaseReportAppService<RptReplenishTraceStoreBranchItemDTO>
    {
        #region implement
        /// <summary>
        /// Sums the three quantity columns, each aliased to its own name to match the real_qty,
        /// stock_qty and y_stock_qty properties of the DTO.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(stock_qty) AS stock_qty,SUM(y_stock_qty) AS y_stock_qty";
        }

        /// <summary>
        /// time is an optional cut-off used only for an end date of today or later; the list holds
        /// at most nine parameters, one for each recognised key.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            // A value that is blank after trimming is treated the same as a missing key, so no
            // @beginDate is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate_ = conditions["beginDate"].ToObject<DateTime?>();

                // 1900-01-01 is used only if the token converts to a null DateTime.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate_ != null)
                {
                    beginDate = beginDate_.Value;
                }

                para.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate_ = conditions["endDate"].ToObject<DateTime?>();

                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//空的时候表示去到很大值

                if (endDate_ != null)
                {
                    //这里需要需要考虑结束时间等于系统时间的情况，如果结束时间是今天，就使用系统时间
                    if (DateTime.Compare(endDate_.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // Taken when the end date is today's local date or later and a cut-off
                        // time was passed; with time null, even today's date falls through to the
                        // 23:59:59 widening below.
                        endDate = time.Value;
                    }
                    else
                    {
                        //如果结束时间不为空，则需要在结束时间时分秒，变为23:59:59
                        endDate = endDate_.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                // In the else branch, an end date at midnight becomes 23:59:59 of the same day;
                // the offsets are added to any time the value already carries, so 10:00 would
                // become 09:59:59 of the next day.
                para.Add(new SqlParameter("@endDate", endDate));


            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trims the value and appends the SQL wildcard %, so "B01" becomes "B01%"; the
                // item, class, brand, supplier and year filters below are built the same way.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrEmpty(conditions["supcust"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@supcust", conditions["supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id alone gets no wildcard and is passed as the exact trimmed value.
                para.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return para;
        }
        #endregion        
    }
}
