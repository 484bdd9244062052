/*
 * Supplies the total, the default sort and the SQL parameters for a per-item detail view of the
 * replenishment trace, with RptReplenishTraceStoreItemDetailDTO rows handled by
 * BaseReportAppService. Only real_qty is totalled, and the default sort is item_no. GetParams
 * reads the same nine condition keys as the store-by-item service. It tests each raw string with
 * IsNullOrWhiteSpace, so a JSON null or whitespace-only value is skipped rather than trimmed
 * first.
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
    public partial class RptReplenishTraceStoreItemDetailAppService : BaseReportAppService<RptReplenishTraceStoreItemDetailDTO>
    {
        #region implement
        protected override string GetSumSqlString()
        {
            // Only the shipped quantity is aggregated, and the alias keeps the real_qty name.
            return "SUM(real_qty) AS real_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            // The key must exist and its string form must hold a non-space character; otherwise no
            // @beginDate is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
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
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? endDate_ = conditions["endDate"].ToObject<DateTime?>();

                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//空的时候表示去到很大值

                if (endDate_ != null)
                {
                    //这里需要需要考虑结束时间等于系统时间的情况，如果结束时间是今天，就使用系统时间
                    if (DateTime.Compare(endDate_.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end date on or after today's local date, with a cut-off time
                        // supplied, is replaced by that exact time; without time it is widened to
                        // 23:59:59 like a past date.
                        endDate = time.Value;
                    }
                    else
                    {
                        //如果结束时间不为空，则需要在结束时间时分秒，变为23:59:59
                        endDate = endDate_.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                // For example, a past end date at midnight becomes 23:59:59 of that day; the
                // 9999-01-01 value is kept only if the conversion gives null.
                para.Add(new SqlParameter("@endDate", endDate));

               
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrWhiteSpace(conditions["branch_no"].ToObject<string>()))
            {
                // The value was checked untrimmed, then trimmed here and suffixed with %, so " S12
                // " becomes "S12%"; the item, class, brand, supplier and year filters below do the
                // same.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrWhiteSpace(conditions["item_no"].ToObject<string>()))
            {
                para.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrWhiteSpace(conditions["item_clsno"].ToObject<string>()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrWhiteSpace(conditions["item_brand"].ToObject<string>()))
            {
                para.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust") && !string.IsNullOrWhiteSpace(conditions["supcust"].ToObject<string>()))
            {
                para.Add(new SqlParameter("@supcust", conditions["supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrWhiteSpace(conditions["year_no"].ToObject<string>()))
            {
                para.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrWhiteSpace(conditions["season_id"].ToObject<string>()))
            {
                // season_id is the one text filter passed without a wildcard, as the exact trimmed
                // value.
                para.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return para;
        }
        #endregion        
    }
}
