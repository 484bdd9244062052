using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 销售库存查询
    /// </summary>
    public class RptItemSaleStockQueryAppservice : BasePhoneReportAppService<RptItemSaleStockQueryDTO>
    {
        /// <summary>
        /// Returns the aggregate column list used for the totals row; each alias must match a
        /// numeric property on the DTO so the summed values bind by name.
        /// </summary>
        protected override string GetSumSqlString()
        {

            return "SUM(sale_qty) as sale_qty,SUM(sale_amt) as sale_amt";
        }

        /// <summary>
        /// Builds SQL parameters only for conditions that are present and non-blank after trimming,
        /// so the query text must add each matching filter under the same condition or the
        /// parameter goes unused.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once so that an end date in the future is clamped to this same instant.
            DateTime? dtServiceTime = DateTime.Now;

            List<SqlParameter> paramList = new List<SqlParameter>();
            // The begin date is passed through as the trimmed string, unlike the end date, so the
            // database does the conversion.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            { paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim())); }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                // Throws if the value is non-blank but cannot be read as a date.
                DateTime? dtEndTime = conditions["endDate"].ToObject<DateTime?>();
                // Fallback used only when the token converts to null.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEndTime.HasValue)
                {
                    // An end date at or after now is replaced by now, so future rows are never
                    // included.
                    if ((DateTime.Compare(dtEndTime.Value, DateTime.Now)) >= 0 && dtServiceTime.HasValue)
                        endDate = dtServiceTime.Value;
                    else
                    {
                        // A value carrying a time of day is kept as given; a bare date is widened
                        // to 23:59:59 of that day, for example 2020-03-05 becomes 2020-03-05
                        // 23:59:59.
                        if (dtEndTime.Value.TimeOfDay.Ticks > 0)
                            endDate = dtEndTime.Value;
                        else
                            endDate = dtEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                        
                }
                // Typed as SQL datetime, which cannot hold dates before 1753.
                paramList.Add(new SqlParameter("@endDate", endDate) { SqlDbType = SqlDbType.DateTime });
            }
            // A trailing wildcard makes this a prefix match, so "01" matches every branch number
            // that starts with "01"; the size of 8 caps the value including the wildcard.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Wrapped on both sides for a contains match; longer text is cut to 50 characters.
                paramList.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }
            // Size and color are matched exactly, with no wildcard added.
            if (conditions.ContainsKey("size") && !string.IsNullOrEmpty(conditions["size"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@size", conditions["size"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            if (conditions.ContainsKey("color") && !string.IsNullOrEmpty(conditions["color"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@color", conditions["color"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            // Class and brand use a prefix match like the branch number.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            return paramList;
        }


        /// <summary>
        /// Default ordering when the caller gives none.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no ASC";
        
        }
    }
}
