/*
 * Supplies the supplier-and-item variant of the customer sales report through the base report
 * hooks. It provides a default sort, query parameters built from the caller's JSON filter
 * dictionary and cutoff time, and export passes that rewrite the profit_per text as a percentage.
 * Unlike its siblings it overrides no totals select list, and its filters include an item barcode
 * prefix. The export hooks change the RptCustSaleQueryCusItemDTO objects in place.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusItemAppService : BaseReportAppService<RptCustSaleQueryCusItemDTO>
    {
        protected override string GetDefaultSort()
        {
            // Default sort column is the supplier number, sup_no.
            return "sup_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // A parameter is added only when its key exists and its trimmed value is non-empty.
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                // Kept as the start bound when the token converts to null.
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
                // Kept as the end bound when the token converts to null, leaving the range open at
                // the end.
                DateTime Temp_Date = DateTime.Parse("9999-01-01 00:00:00");
                if (tempDate != null)
                {
                    //查询日期不早于当天时使用传入的截止时间
                    if (DateTime.Compare((DateTime)tempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // Reached only for an end date of today or later, judged against today's
                        // midnight, with a cutoff time supplied; otherwise the chosen day runs to
                        // 23:59:59.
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
                // Trim plus a trailing % gives a prefix pattern, e.g. ' 100' becomes '100%'; each
                // later code filter does the same.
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
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Barcode filter found only in this item-level report, also built as a prefix
                // pattern.
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
        protected override void HandleExportDatas(List<RptCustSaleQueryCusItemDTO> lst)
        {
            //毛利率转为百分比格式
            lst.ForEach(p =>
            {
                // Current-culture parse and "p" format: '0.3' turns into 30.00% under en-US. Rows
                // are parsed without a null check, so each must hold numeric text.
                string profit_per = (decimal.Parse(p.profit_per)).ToString("p");
                p.profit_per = profit_per;
            });
        }
        protected override void HandleExportSumDatas(RptCustSaleQueryCusItemDTO sum)
        {
            // A null totals margin stays null; only present text is reformatted.
            string profit_per = sum.profit_per == null ? null : (decimal.Parse(sum.profit_per)).ToString("p");
            sum.profit_per = profit_per;
        }
    }

}
