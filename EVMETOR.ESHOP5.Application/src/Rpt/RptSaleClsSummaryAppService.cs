/*
 * Gives the sales-by-class summary report its totals SQL and turns request conditions into SQL
 * parameters. GetParams always emits @beginDate and @endDate. It falls back to year-1900 and
 * year-9999 bounds when a date is missing, blank or converts to null. An explicit end date is
 * widened to the last second of that day, unless it is today or later and a time was passed, in
 * which case that time becomes the cutoff. The five code filters are added only when non-blank,
 * each trimmed and suffixed with % as a prefix pattern.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSaleClsSummaryAppService : BaseReportAppService<RptSaleClsSummaryDTO>
    {
        protected override String GetSumSqlString()
        {
            // The overall rate divides summed profit by summed sales instead of adding per-row
            // rates, and yields 0 when the sales total is zero. For instance, profits of 20 and 10
            // over sales of 100 and 50 give 30/150 = 0.2, not 0.3.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,case when SUM(sale_amt) = 0 then 0 else SUM(avg_profit_amt)/SUM(sale_amt) end as avg_rate";
        }


        /// <summary>
        /// time is read only for the end date. A condition key that is missing entirely behaves the
        /// same as one whose value is blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> spList = new List<SqlParameter>();

            // These wide defaults leave the date range effectively open on whichever side the
            // caller gives no bound.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // A value that converts to null leaves the default begin date in place.
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpBeginDate != null)
                {
                    beginDate = (DateTime)tmpBeginDate;
                }
            }

            spList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate != null)
                {
                    // The comparison is against the local current date, so an end date of today or
                    // any later day, with a non-null time, is replaced by that time instead of
                    // being padded.
                    if (DateTime.Compare((DateTime)tmpEndDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // Earlier end dates are padded to 23:59:59 so the whole day falls inside
                        // the range; an end date of yesterday becomes yesterday at 23:59:59.
                        endDate = ((DateTime)tmpEndDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            spList.Add(new SqlParameter("@endDate", endDate));

            // Unlike the dates, each of these filters produces no parameter at all when absent, so
            // the list's length varies with the request.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !String.IsNullOrEmpty(conditions["sup_no"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }


            // Order is begin date, then end date, then whichever of the branch, class, item,
            // supplier and brand filters were supplied.
            return spList;
        }


    }

    /// <summary>
    /// 销售分类汇总类别DTO
    /// </summary>
    public class RptSaleClsSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品大类编号
        /// </summary>
        public String item_clsno_grandfather { get; set; }
        /// <summary>
        /// 商品中类编号
        /// </summary>
        public String item_clsno_father { get; set; }
        /// <summary>
        /// 商品小类编号
        /// </summary>
        public String item_clsno { get; set; }
        /// <summary>
        /// 商品小类名称
        /// </summary>
        public String item_clsname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 成本额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get; set; }
    }
}
