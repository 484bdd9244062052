/*
 * Produces the supplier-and-item-category variant of the customer sales report through the same
 * base-class hooks as the brand report. The hooks are a totals select list, a default sort, filter
 * parameters built from the request's JSON conditions, and two export passes that turn the varchar
 * margin into percentage text. GetParams receives the caller's cutoff time and decides for each
 * condition whether a parameter exists at all. The SQL fills RptCustSaleQueryCusClsDTO objects,
 * and the export hooks rewrite profit_per in place on each row and on the totals object.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptCustSaleQueryCusClsAppService : BaseReportAppService<RptCustSaleQueryCusClsDTO>
    {
        /// <summary>
        /// Aliases line up one-to-one with the DTO's properties. The margin divides the summed
        /// columns rather than averaging row margins: rows of 20/100 and 20/300 give 40/400, '0.1',
        /// whereas averaging 0.2 and 0.0667 would give about 0.133. The float conversions keep the
        /// quotient fractional.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Margin is SUM(avg_amt) / SUM(sml_amt), rounded to two places and returned as text,
            // e.g. 30 / 200 gives '0.15'. When the sml_amt total is zero the query returns '0'
            // rather than dividing by zero.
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
            // Default ordering is by supplier number, a column the DTO carries as sup_no.
            return "sup_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // The list starts empty and grows only for conditions whose key exists and whose
            // trimmed text is non-empty; whitespace-only values are ignored like missing ones.
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDate = conditions["beginDate"].ToObject<DateTime?>();
                // When the token yields no date, this fixed early default is kept so the range has
                // no effective start.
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
                // Likewise a null date keeps this far-future default as an open upper bound.
                DateTime Temp_Date = DateTime.Parse("9999-01-01 00:00:00");
                if (tempDate != null)
                {
                    //查询日期不早于当天时使用传入的截止时间
                    if (DateTime.Compare((DateTime)tempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // The comparison is against today's midnight, so an end date of today at
                        // any hour, or any later date, uses the supplied cutoff time when one is
                        // given.
                        Temp_Date = time.Value;
                    }
                    else
                    {
                        //加上结束时间的最后一刻
                        Temp_Date = ((DateTime)tempDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Otherwise a past day, or any day when time is null, is widened to the end of
                // that day, e.g. a date at 00:00 becomes the same date at 23:59:59.
                parameters.Add(new SqlParameter("@endDate", Temp_Date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each code filter is trimmed and suffixed with %, e.g. 'A1 ' becomes 'A1%',
                // making it a prefix pattern.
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
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Unlike the brand report, this one also accepts an item category prefix, built by
                // the same trim-and-% rule.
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
            return parameters;
        }
        protected override void HandleExportDatas(List<RptCustSaleQueryCusClsDTO> lst)
        {
            //毛利率转为百分比格式
            lst.ForEach(p =>
            {
                // Both the parse and the "p" format use the current culture; "p" scales by 100 to
                // two decimals, so '0.15' prints as 15.00% in en-US. No null check is made here,
                // so each row's profit_per must be numeric text.
                string profit_per = (decimal.Parse(p.profit_per)).ToString("p");
                p.profit_per = profit_per;
            });
        }
        protected override void HandleExportSumDatas(RptCustSaleQueryCusClsDTO sum)
        {
            // The totals object may hold a null margin; the ternary keeps it null and only parses
            // a value that exists.
            string profit_per = sum.profit_per == null ? null : (decimal.Parse(sum.profit_per)).ToString("p");
            sum.profit_per = profit_per;
        }
    }

    /// <summary>
    /// Report row for supplier and item category; nullable decimals hold totals that may be NULL,
    /// and profit_per is text because it is read as varchar and written back as a formatted
    /// percentage.
    /// </summary>
    public class RptCustSaleQueryCusClsDTO : BaseReportDTO
    {
        //厂商编号
        public string sup_no { get; set; }
        //厂商名称
        public string sup_name { get; set; }
        //商品类别
        public string item_clsno { get; set; }
        //商品类别名
        public string item_clsname { get; set; }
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
