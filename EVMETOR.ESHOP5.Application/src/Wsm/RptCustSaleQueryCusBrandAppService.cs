/*
 * Builds the supplier-and-brand variant of a customer sales report on top of the shared report
 * base. Its overrides supply the aggregate column list for the totals, the default sort column,
 * and SQL parameters derived from the caller's filter dictionary, and two export hooks reformat
 * the margin text. Data goes from the JSON conditions into named SqlParameters, then through SQL
 * whose select list ends in a margin computed from the summed columns. It lands in
 * RptCustSaleQueryCusBrandDTO objects, whose profit_per string the export hooks rewrite in place
 * as a percentage.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusBrandAppService : BaseReportAppService<RptCustSaleQueryCusBrandDTO>
    {
        /// <summary>
        /// Every alias equals a property name on RptCustSaleQueryCusBrandDTO. The margin is a ratio
        /// of totals, not a sum of per-row ratios: rows with avg_amt/sml_amt of 10/100 and 90/100
        /// give 100/200, '0.5', not 0.1 + 0.9. Converting both sums to float keeps the quotient
        /// fractional whatever the column types.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // profit_per is avg_amt over sml_amt rounded to two places and returned as varchar,
            // e.g. 250 / 1000 gives '0.25'. A zero sml_amt total yields '0' instead of a
            // divide-by-zero error.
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
            // Sorts by the supplier number column, which the DTO exposes as sup_no.
            return "sup_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // Only keys that are present and non-blank after trimming produce a parameter, so an
            // omitted filter adds nothing to the list.
            var parameters = new List<SqlParameter>();
            // The null-conditional ?. lets a JSON null value count as blank here instead of
            // reaching Trim.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to a null date, this fixed early default stays as the
                // start bound, leaving the range open at the start.
                DateTime Temp_Date = DateTime.Parse("1900-01-01 00:00:00");
                if (tempDate != null)
                {
                    Temp_Date = (DateTime)tempDate;
                }
                parameters.Add(new SqlParameter("@beginDate", Temp_Date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? tempDate = conditions["endDate"].ToObject<DateTime?>();
                // A null conversion leaves this far-future default, so the upper bound stays open.
                DateTime Temp_Date = DateTime.Parse("9999-01-01 00:00:00");
                if (tempDate != null)
                {
                    //查询日期不早于当天时使用传入的截止时间
                    if (DateTime.Compare((DateTime)tempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // tempDate is compared with today's midnight, so an end date of today at
                        // any hour, or any later date, qualifies when a cutoff time was passed.
                        Temp_Date = time.Value;
                    }
                    else
                    {
                        //加上结束时间的最后一刻
                        Temp_Date = ((DateTime)tempDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // For a past end date given at 00:00, the else branch yields that day at 23:59:59,
                // so the whole day falls inside the range.
                parameters.Add(new SqlParameter("@endDate", Temp_Date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Trimming and appending % turns ' 01 ' into '01%', a prefix pattern; every code
                // filter below follows the same rule.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>()?.Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
        protected override void HandleExportDatas(List<RptCustSaleQueryCusBrandDTO> lst)
        {
            //毛利率转为百分比格式
            lst.ForEach(p =>
            {
                // decimal.Parse and the "p" format both follow the current culture; "p" multiplies
                // by 100 and shows two decimals, so '0.25' becomes 25.00% under en-US. Every row
                // must therefore carry numeric profit_per text.
                string profit_per = (decimal.Parse(p.profit_per)).ToString("p");
                p.profit_per = profit_per;
            });
        }
        protected override void HandleExportSumDatas(RptCustSaleQueryCusBrandDTO sum)
        {
            // The totals row is formatted the same way when it carries a ratio.
            if (sum.profit_per == null)
            {
                // A null ratio on the totals object is left null instead of being parsed.
                return;
            }
            string profit_per = (decimal.Parse(sum.profit_per)).ToString("p");
            sum.profit_per = profit_per;
        }
    }

    /// <summary>
    /// Result row type: the amount and quantity totals are nullable decimals so a NULL sum can be
    /// held, while profit_per is a string because it arrives as varchar text and leaves as
    /// formatted percentage text.
    /// </summary>
    public class RptCustSaleQueryCusBrandDTO : BaseReportDTO
    {
        //厂商编号
        public string sup_no { get; set; }
        //厂商名称
        public string sup_name { get; set; }
        //商品品牌
        public string brand_no { get; set; }
        //品牌名称
        public string brand_name { get; set; }
        //发货总数量
        public decimal? sml_qty { get; set; }
        //发货总额
        public decimal? sml_amt { get; set; }
        //不含税合计
        public decimal? sub_amt_tax { get; set; }
        //进项税合计
        public decimal? tax_amt { get; set; }
        //实际发货数量
        public decimal? real_qty { get; set; }

        //含税合计
        public decimal? sub_amt { get; set; }
        //退货总数量
        public decimal? return_qty { get; set; }
        //退货总额
        public decimal? return_amt { get; set; }
        //领用总数量
        public decimal? send_qty { get; set; }
        //领用总额
        public decimal? send_amt { get; set; }
        //总成本
        public decimal? cost_amt { get; set; }
        //平均账面总价
        public decimal? avg_amt { get; set; }
        //毛利率
        public string profit_per { get; set; }
    }
}
