using System.Collections.Generic;
using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Customer sales summary grouped by area, defaulting to area_no order.
    /// </summary>
    public class RptCustSaleQueryAreaSummaryAppService : BaseReportAppService<RptCustSaleQueryAreaSummaryDTO>
    {
        /// <summary>
        /// profit_per comes back as text rounded to two decimals, as a ratio of avg_amt to sub_amt,
        /// and '0' when total sales are zero so the division never runs; e.g. 250 over 1000 gives
        /// '0.25'.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, 
                     case SUM(sub_amt) when 0 then '0'
                        else 
                            convert(varchar,Round(convert(float,SUM(avg_amt))/convert(float,SUM(sub_amt)),2)) end
                     as profit_per ";
        }

        protected override string GetDefaultSort()
        {
            return "area_no";
        }
        /// <summary>
        /// Text filters are trimmed and get a trailing '%' for prefix matching; a key that is
        /// missing or blank adds no parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value present but not readable as a date leaves the floor of 1900-01-01.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateDate = beginDate.Value;
                }

                list.Add(new SqlParameter("@beginDate", beginDateDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A value present but not readable as a date leaves a ceiling far in the future.
                DateTime endDateDate = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate != null)
                {
                    // For today or a later date, the caller's time caps the range, so rows after
                    // that moment are left out; past days run to 23:59:59, the last whole second
                    // of that day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateDate = time.Value;
                    }
                    else
                    {
                        endDateDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", endDateDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + '%'));
            }

            return list;
        }
        /// <summary>
        /// Turns the SQL ratio text into a percent string for export; 0.25 becomes a percent text
        /// close to 25.00 %, with the exact spacing and symbol set by the current culture.
        /// </summary>
        protected override void HandleExportDatas(List<RptCustSaleQueryAreaSummaryDTO> lst)
        {
            lst.ForEach(p =>
            {
                // Parsing uses the current culture, so the SQL text must match that culture's
                // decimal separator.
                decimal? profit_perd = decimal.Parse(p.profit_per);
                string profit_per = ((decimal)profit_perd).ToString("p");

                p.profit_per = profit_per;
            });
        }

        /// <summary>
        /// Same percent formatting for the totals row.
        /// </summary>
        protected override void HandleExportSumDatas(RptCustSaleQueryAreaSummaryDTO sum)
        {
            decimal? profit_perd = decimal.Parse(sum.profit_per);
            string profit_per = ((decimal)profit_perd).ToString("p");
            sum.profit_per = profit_per;
        }
    }
    public class RptCustSaleQueryAreaSummaryDTO : BaseReportDTO
    {
       
        public string area_no { get; set; }
       
        public string area_name { get; set; }
        
        public decimal? sml_qty { get; set; }
        
        public decimal? sml_amt { get; set; }
        
        public decimal? sub_amt_tax { get; set; }
        
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt { get; set; }

        /// <summary>
        /// 平均费用
        /// </summary>
        public decimal? avg_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public string profit_per { get; set; }
    }
}
