/*
 * Implements the RptCustSaleQueryCusOper report on the shared report base. It supplies a totals
 * select list ending in a margin ratio, a supplier-number default sort, SQL parameters derived
 * from the JSON conditions and a cutoff time, and export hooks that turn the margin text into
 * percentages. Its filter set is the narrowest of these reports, with no brand or category prefix.
 * The export passes change RptCustSaleQueryCusOperDTO rows and the totals object in place.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusOperAppService : BaseReportAppService<RptCustSaleQueryCusOperDTO>
    {
        /// <summary>
        /// Each alias matches a property name in the result DTO. The ratio is taken over the summed
        /// totals, so rows of 30/100 and 10/60 give 40/160, '0.25', rather than averaging 0.3 and
        /// 0.167.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Margin is SUM(avg_amt) / SUM(sml_amt), rounded to two places, as varchar, e.g. 40 /
            // 160 gives '0.25'. A zero sml_amt total returns '0' so the export parse still sees a
            // number.
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sml_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sml_amt)),2)) end
                     as profit_per ";
            
        }
        protected override string GetDefaultSort()
        {
            // Default ordering column is sup_no.
            return "sup_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // Conditions that are absent or blank after trimming contribute no parameter.
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback start bound, kept when the token converts to null.
                DateTime Temp_Date = DateTime.Parse("1900-01-01 00:00:00");
                if (tempDate != null)
                {
                    Temp_Date = (DateTime)tempDate;
                }
                parameters.Add(new SqlParameter("@beginDate", Temp_Date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback end bound, kept when the token converts to null.
                DateTime Temp_Date = DateTime.Parse("9999-01-01 00:00:00");
                if (tempDate != null)
                {
                    //查询日期不早于当天时使用传入的截止时间
                    if (DateTime.Compare((DateTime)tempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // Taken when the end date is today or later, judged against today's
                        // midnight, and a cutoff time was passed. A past date or a null time uses
                        // the end-of-day branch instead, e.g. a date at 00:00 becomes 23:59:59
                        // that day.
                        Temp_Date = time.Value;
                    }
                    else
                    {
                        //加上结束时间的最后一刻
                        Temp_Date = ((DateTime)tempDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", Temp_Date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each code filter is trimmed and given a trailing %, so 'B2' becomes 'B2%', a
                // prefix pattern.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
        protected override void HandleExportDatas(List<RptCustSaleQueryCusOperDTO> lst)
        {
            //毛利率转为百分比格式
            lst.ForEach(p =>
            {
                // Parsed and formatted with the current culture; "p" multiplies by 100 with two
                // decimals, so '0.25' reads 25.00% in en-US. Every row needs numeric profit_per
                // text, as no null check is made.
                string profit_per = (decimal.Parse(p.profit_per)).ToString("p");
                p.profit_per = profit_per;
            });
        }
        protected override void HandleExportSumDatas(RptCustSaleQueryCusOperDTO sum)
        {
            // The totals margin is reformatted only when present; null passes through unchanged.
            string profit_per = sum.profit_per == null ? null : (decimal.Parse(sum.profit_per)).ToString("p");
            sum.profit_per = profit_per;
        }
    }

}
