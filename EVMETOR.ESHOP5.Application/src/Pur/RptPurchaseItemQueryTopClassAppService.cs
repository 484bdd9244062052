/*
 * Turns the report's JSON filter conditions into SQL parameters for the top-class purchase item
 * query. Only keys that are present with a non-blank value produce a parameter, so the query side
 * sees just the filters that were filled in. Most text filters are trimmed and given a trailing %
 * for prefix matching, while sheet type, supplier number, season, price property and age are
 * passed as exact values. The date range is widened to whole days, and an end date reaching today
 * can be cut off at the supplied time instead.
 */
using EVMETOR.ESHOP5.Domain.Pur;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购商品查询类别表 大类查询 数据层
    /// </summary>
    public partial class RptPurchaseItemQueryTopClassAppService : BasePurchaseReportAppService<RptPurchaseItemQueryClassDTO>
    {

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ParamList = new List<SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, the lower bound falls back to a far-past date, so
                // it excludes no rows.
                var beginDate1 = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    beginDate1 = beginDate.Value;
                ParamList.Add(new SqlParameter("@beginDate", beginDate1));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Far-future fallback upper bound, used when the value converts to null.
                var endDate1 = new DateTime(9999, 01, 01);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time was passed in, that time
                    // becomes the upper bound. Otherwise the bound is pushed to 23:59:59 of the
                    // end day so the whole day is included, e.g. an end date at midnight becomes
                    // 23:59:59 the same day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDate1 = time.Value;
                    else
                        endDate1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                ParamList.Add(new SqlParameter("@endDate", endDate1));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns the branch number into a prefix pattern, so one branch code
                // also covers codes that start with it.
                ParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>()?.Trim()))
            {
                // Sheet type is matched exactly, without a % suffix.
                ParamList.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                string tempStr = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with a bracket is treated as '[code]name' and only the code
                // inside is kept, e.g. '[A01]Shop' gives IndexOf(']') = 4 and Substring(1, 3) =
                // 'A01'. Any other value is used whole, and the supplier number gets no % suffix
                // either way.
                if (tempStr.IndexOf('[') == 0 && tempStr.Contains('[') && tempStr.Contains(']'))
                {
                    tempStr = tempStr.Substring(1, tempStr.IndexOf(']') - 1);
                    ParamList.Add(new SqlParameter("@supcust_no", tempStr));
                }
                else
                    ParamList.Add(new SqlParameter("@supcust_no", tempStr));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>()?.Trim()))
            {
                // The condition key pricefea_id is bound under the parameter name @price_property.
                ParamList.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>()?.Trim()))
            {
                ParamList.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // The list holds only parameters for supplied conditions and is empty when none are
            // given.
            return ParamList;
        }
    }
}
