/*
 * Configures a wholesale report summarised by season: the columns that are totalled, ascending
 * season order, and the SQL parameters built from a dictionary of JSON filter conditions plus an
 * optional cut-off time. Dates become a begin and end bound with wide fallbacks. Every other
 * filter is trimmed and sent with a trailing % as a prefix pattern, and blank or missing
 * conditions add no parameter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleItemClsQuerySeasonSummaryAppService : BaseReportAppService<RptWholesaleItemClsQuerySeasonSummaryDTO>
    {
        protected override string GetSumSqlString()
        {
            // Each SUM is aliased to its source column name, so totals come back under the same
            // names as the columns they add up.
            return @"SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt,
                     SUM(sub_tax_amt) AS sub_tax_amt,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty,
                     SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }
        protected override string GetDefaultSort()
        {
            return "season_no asc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // When testing for blank, a JSON null token converts to a null string and ?? "" turns
            // it into an empty one, so that condition is skipped instead of being trimmed; a
            // missing key is skipped too.
            List<SqlParameter> ret = new List<SqlParameter>();
            //单据日期(开始)
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty((conditions["beginDate"].ToObject<string>() ?? "").Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A date that converts to null leaves the year-1900 start of day as the lower
                // bound.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginTime = beginDate.Value;
                }
                ret.Add(new SqlParameter("@beginDate", beginTime));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty((conditions["endDate"].ToObject<string>() ?? "").Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The fallback upper bound is the start of year 9999, used when the end date
                // converts to null.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // For an end date of today or later with a cut-off time supplied, the range
                    // ends at that time. DateTime.Now.Date is local midnight, so the comparison
                    // works by day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)//查询截止时间为当天
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // An earlier end date, or today with no cut-off time, is stretched to
                        // 23:59:59 on that day, so the whole day falls inside the range.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", endTime));
            }
            //对应分店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty((conditions["branch_no"].ToObject<string>() ?? "").Trim()))
            {
                // Text filters are trimmed and sent with a trailing %; for example "A1 " becomes
                // "A1%". The null guard above ensures this second ToObject call returns a non-null
                // string.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty((conditions["supcust_no"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            //供应商类别
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty((conditions["supcust_clsno"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty((conditions["item_no"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty((conditions["branch_area"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty((conditions["item_clsno"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty((conditions["brand_no"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty((conditions["season_id"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim() + "%"));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty((conditions["year_no"].ToObject<string>() ?? "").Trim()))
            {
                ret.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //单据性质
            if (conditions.ContainsKey("ddlSheetType") && !string.IsNullOrEmpty((conditions["ddlSheetType"].ToObject<string>() ?? "").Trim()))
            {
                // The sheet type is also a prefix pattern, so a short code matches every type that
                // begins with it.
                ret.Add(new SqlParameter("@ddlSheetType", conditions["ddlSheetType"].ToObject<string>().Trim() + "%"));
            }
            return ret;
        }

    }
}
