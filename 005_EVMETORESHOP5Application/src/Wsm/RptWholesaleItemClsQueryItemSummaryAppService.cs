using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
	/// RptWholesaleItemClsQueryItemSummaryAppService.cs 2015-8-12
    /// 进销存查询报表->业务逻辑控制类
	/// </summary>	
	public class RptWholesaleItemClsQueryItemSummaryAppService : BaseReportAppService<RptWholesaleItemClsQueryItemSummaryDTO>
	{
        /// <summary>
        /// 获取进销存查询专用sql串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals row for the report. Every numeric column is summed, including the unit price
            // sale_price, so its total is a sum of prices rather than a price.
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt,sum(sale_price) as sale_price,sum(sale_total_price) as sale_total_price";
        }

        /// <summary>
        /// Used when the request gives no sort column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }
        /// <summary>
        /// 用于参数映射 与Query配合使用    
        /// </summary>
        /// <param name="conditions">要转换的参数</param>
        /// <returns>Query中要替换的参数列表</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A date key that is present but blank adds no parameter, so the query must handle a
            // missing @beginDate. A value that cannot be parsed as a date falls back to
            // 1900-01-01.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? dtime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime? time1 = new DateTime(1900, 1, 1,0,0,0);
                if (dtime.HasValue) time1 = dtime.Value;
                parameters.Add(new SqlParameter("@beginDate", time1));
            }

            // Blank values are skipped the same way as beginDate; an end value that cannot be
            // parsed becomes 9999-01-01.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? dtime = conditions["endDate"].ToObject<DateTime?>();
                
                DateTime? time1 = new DateTime(9999, 1, 1,0,0,0);
                if (dtime.HasValue)
                {
                    // If the end date is today or later and the caller passed a time, that time
                    // becomes the upper bound. Otherwise the bound is stretched to the last second
                    // of the chosen day, e.g. 2015-08-12 gives 2015-08-12 23:59:59.
                    if(DateTime.Compare(dtime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        time1 = time.Value;
                    }else
                    {
                        DateTime dttime = dtime.Value;
                        DateTime endTime = dttime.AddHours(23);
                        time1 = endTime.AddMinutes(59).AddSeconds(59);

                    }
                }
                parameters.Add(new SqlParameter("@endDate", time1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // Every code filter below is trimmed and given a trailing "%", so it matches as a
                // prefix (branch "01" matches "0101"), assuming the query compares it with LIKE.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<String>().Trim() + "%"));
            }
            // The sheet type also becomes a prefix pattern, so a short code matches every sheet
            // type that starts with it.
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty(conditions["ddlSheetType"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<String>().Trim() + "%"));
            }
            return parameters;
        }
	}
}
