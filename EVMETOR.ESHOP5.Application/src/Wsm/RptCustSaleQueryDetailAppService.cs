/*
 * Fills in the report-specific parts that the base report service asks for: the sum select list,
 * the default sort column, the SQL parameters built from the filter conditions, and the
 * export-time formatting of profit_per. GetParams adds a named parameter only for each condition
 * that is present and not blank after trimming. Text filters get a trailing % wildcard, except
 * season_id, which is passed unchanged. Dates become a begin and end bound. On export, each row's
 * ratio string is turned into a percentage.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryDetailAppService : BaseReportAppService<RptCustSaleQueryDetailDTO>
    {
        /// <summary>
        /// The alias names in this list are expected to match the DTO's properties, so the sum row
        /// fills the same fields as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // profit_per is SUM(avg_amt)/SUM(sml_amt), rounded to two places, and the string '0'
            // when SUM(sml_amt) is zero, so it always parses as a decimal.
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
            // This is a bare column name with no direction.
            return @"supcust_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var pars = new List<SqlParameter>();


            // A key that is present but holds only whitespace is treated the same as a missing
            // key, and no parameter is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // This far-past fallback is used only when the conversion yields null.
                DateTime begintDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null) begintDate = (DateTime)dt;
                pars.Add(new SqlParameter("@beginDate", begintDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // This far-future fallback is used only when the converted end date is null.
                DateTime endsDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is today or later and the caller passed a time, that time
                    // becomes the bound. Otherwise the bound is 23:59:59 on the given day, for
                    // example a past day at midnight plus 23h 59m 59s. Without a time, a future
                    // end date also takes the end-of-day branch.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        endsDate = (DateTime)time;
                    else
                        endsDate = ((DateTime)endDate).AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
                    
                pars.Add(new SqlParameter("@endDate", endsDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Example: a branch_no of " 01 " becomes "01%".
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id gets no wildcard, so only the exact trimmed value is sent.
                pars.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // If no conditions qualify, the list is empty.
            return pars;
        }

        /// <summary>
        /// Unlike the summary report's export, this method does not call the base handler first.
        /// </summary>
        protected override void HandleExportDatas(List<RptCustSaleQueryDetailDTO> lst)
        {
            
            lst.ForEach(p =>
            {                
                // The "p" format multiplies by 100 and uses the current culture, so "0.25" becomes
                // about 25.00 %. A null or non-numeric profit_per makes decimal.Parse throw.
                var v = decimal.Parse(p.profit_per).ToString("p");
                p.profit_per = v;
            });
        }

    }
}
