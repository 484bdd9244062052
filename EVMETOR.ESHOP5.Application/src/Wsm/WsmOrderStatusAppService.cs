/*
 * Supplies the order-status report's query settings to its base report service: the aggregate
 * column list, the default sort column, and SQL parameters built from filter conditions sent as
 * JSON. Each filter becomes a parameter only when its key is present and its value is non-blank
 * after trimming, so absent filters add nothing to the list. Date bounds are defaulted or widened
 * to cover whole days, and most text filters get a trailing wildcard for prefix matching.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class WsmOrderStatusAppService : BaseReportAppService<WsmOrderStatusDTO>  
    {
        /// <summary>
        /// 获取求合的列，若无则返回string.Empty
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Each sum keeps its source column name as its alias, so total rows carry the same
            // field names as detail rows.
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,
                     SUM(order_qty) AS order_qty,SUM(unreal_qty) AS unreal_qty,SUM(send_qty) AS send_qty";
        }

        /// <summary>
        /// 获取默认的排序列
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 查询条件准备
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // Only filters that pass the checks below are added, so an empty conditions dictionary
            // yields an empty list.
            List<SqlParameter> parasSto = new List<SqlParameter>();

            // The value is checked first as a string, so blank or whitespace-only values are
            // skipped before the date conversion.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback applies when the value converts to null and gives an effectively
                // open lower bound.
                DateTime beginDate_=new DateTime(1900,1,1,0,0,0);
                if (beginDate.HasValue)
                {
                    beginDate_ = beginDate.Value;
                }
              parasSto.Add(new SqlParameter("@beginDate", beginDate_));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()) )
            {
                  DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                  // This far-future fallback applies when the value converts to null.
                  DateTime endDate_ = new DateTime(9999, 1, 1, 0, 0, 0);
                  if (endDate.HasValue)
                  {
                      // When the end date is today or later and a time was supplied, that time
                      // becomes the cutoff instead of the end of the chosen day.
                      if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time != null)
                      {
                          endDate_ = time.Value;
                      }
                      else
                      {
                          // Otherwise the bound is stretched to the last second of that day: a
                          // date at midnight becomes 23:59:59 of the same day, so rows from later
                          // that day still fall inside.
                          endDate_ = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                      }
                  }

                parasSto.Add(new SqlParameter("@endDate", endDate_)); 
            }
           
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                // The trimmed value gets a trailing %, so that in a LIKE comparison "S01" becomes
                // the prefix pattern "S01%"; the item, class, branch, sheet, barcode and year
                // filters below do the same.
                parasSto.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()+"%")); 
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                parasSto.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%")); 
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                parasSto.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%")); 
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                parasSto.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%")); 
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                parasSto.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim()+"%")); 
            }

            if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>()?.Trim()))
            {
                // Unlike the prefix filters, order status is passed without a wildcard.
                parasSto.Add(new SqlParameter("@order_Status", conditions["order_Status"].ToObject<string>().Trim())); 
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                parasSto.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%")); 
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                parasSto.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%")); 
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season id, like order status, is passed without a wildcard.
                parasSto.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

               return parasSto; 
        }
    }
}
