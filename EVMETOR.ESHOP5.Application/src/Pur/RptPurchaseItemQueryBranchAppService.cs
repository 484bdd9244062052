/*
 * Defines the branch-level delivered-goods statistics report: an aggregate column list and the SQL
 * parameters built from the user's query conditions, both as overrides of BaseReportAppService.
 * Parameters are created only for conditions that are present and not blank, so the set of names
 * passed on varies from query to query. Most text filters get a trailing "%" for prefix matching,
 * while sheet_type, season_id, price property and age_id stay exact. The DTO's properties match
 * the aliases in the aggregate SQL one for one.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Bas;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进销存送货商品统计查询（按门店统计）Application服务
    /// </summary>
    public partial class RptPurchaseItemQueryBranchAppService : BaseReportAppService<RptPurchaseItemQueryBranchDTO>
    {
        /// <summary>
        /// Returns a SELECT fragment that sums each quantity and amount under its own alias.
        /// profit_rate is recomputed from the summed totals instead of being added up per row. For
        /// example, profit 30 over total sales 200 gives 0.15, and a zero total gives 0 rather than
        /// a division error.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
SUM(total_sale_qty) AS total_sale_qty,
SUM(total_sale_amt) AS total_sale_amt,SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }

        /// <summary>
        /// Turns the condition dictionary into named parameters. time, when supplied, replaces the
        /// end of the range for an end date of today or later. A key that is missing or whose
        /// trimmed text is empty adds no parameter at all.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> p = new List<SqlParameter>();

            // The string check only filters out blank input; the value is then converted again as
            // a nullable DateTime.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // The year-1900 start is kept only if the conversion produces no value.
                var beginDue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDue = beginDate.Value;
                }
                p.Add(new SqlParameter("@beginDate", beginDue));
            }

            // Filled-in end dates are widened to cover the whole day, unless they reach today and
            // a cut-off time was given.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the conversion yields no value, the far-future year-9999 bound is sent, so
                // the range is effectively open at the end.
                var endDue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // Compares with today's date at midnight, so an end date of today or any later
                    // day takes the supplied time when one exists.
                    if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDue = time.Value;
                    }
                    else
                    {
                        // For example, an end date of yesterday, which carries no time, becomes
                        // yesterday at 23:59:59 so that records from the whole day fall inside the
                        // range.
                        endDue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                p.Add(new SqlParameter("@endDate", endDue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns the value into a prefix pattern, so "01" matches every
                // branch number that starts with "01".
                p.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // No "%" is appended here, so the sheet type must match in full.
                p.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supcust_no = conditions["supcust_no"].ToObject<string>().Trim();

                // Handles values shaped like "[code]name" by keeping only the text between the
                // leading "[" and the first "]". With "[S001]Shop", IndexOf(']') is 5 and
                // Substring(1, 4) gives "S001". Text not starting with "[" is passed through
                // unchanged.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // Supplier numbers get no "%", unlike the other code filters, so they are
                    // matched exactly.
                    p.Add(new SqlParameter("@supcust_no", supcust_no));
                }
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The condition key pricefea_id is sent under the parameter name @price_property,
                // so the SQL refers to the latter.
                p.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                p.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // May be empty when no condition is filled in.
            return p;
        }


    }

    /// <summary>
    /// 进销存送货商品统计查询DTO
    /// </summary>
    public partial class RptPurchaseItemQueryBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 送货数量
        /// </summary>
        public decimal? pi_qty { set; get; }
        /// <summary>
        /// 采购退货量
        /// </summary>
        public decimal? return_qty { set; get; }
        /// <summary>
        /// 送货金额
        /// </summary>
        public decimal? pi_amt { set; get; }
        /// <summary>
        /// 采购退货额
        /// </summary>
        public decimal? return_amt { set; get; }
        /// <summary>
        /// 赠货量
        /// </summary>
        public decimal? give_qty { set; get; }
        /// <summary>
        /// 进货扣点额
        /// </summary>
        public decimal? sub_amt_tax { set; get; }
        /// <summary>
        /// 进货扣点额
        /// </summary>
        public decimal? plus_amt { set; get; }
        /// <summary>
        /// 费用冲抵数量
        /// </summary>
        public decimal? sub_qty { set; get; }
        /// <summary>
        /// 费用冲抵额
        /// </summary>
        public decimal? sub_amt { set; get; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amt { set; get; }
        /// <summary>
        /// 总销量
        /// </summary>
        public decimal? total_sale_qty { set; get; }
        /// <summary>
        /// 总销售额
        /// </summary>
        public decimal? total_sale_amt { set; get; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt { set; get; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { set; get; }
    }

}
