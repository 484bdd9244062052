/*
 * Supplies the totals row, default ordering, SQL parameters and export formatting for a wholesale
 * gross-profit report by branch and item class. GetParams turns optional date, branch and
 * item-class filters into parameters, giving the text values a trailing "%" for prefix matching.
 * The two export hooks overwrite profit_per on every row and on the totals with profit_amt /
 * sub_amt written as a percentage string.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发毛利分析表(门店按商品品类分析)的应用服务
    /// </summary>
    public partial class RptWholesaleProfitBigClsSummaryAppService : BaseReportAppService<RptWholesaleProfitClsSummaryDTO>
    {
        /// <summary>
        /// 要算总和的字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // profit_per here is the ratio of the summed profit to the summed sales, not a sum of
            // row ratios. It is 0 when total sales are zero, and it is converted to varchar
            // because the DTO holds profit_per as a string.
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// 获取sql参数
        /// </summary>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> parameters = new List<System.Data.SqlClient.SqlParameter>();
            // Each filter becomes a parameter only when its key exists and its trimmed value is
            // non-empty. A value that converts to a null date falls back to a bound far in the
            // past for the start or far in the future for the end.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<System.DateTime?>();
                System.DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                {
                    beginDate = begin.Value;
                }
                parameters.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<System.DateTime?>();
                System.DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    // An end date of today or later, when a snapshot time is supplied, uses that
                    // time. Otherwise the end bound is 23:59:59 of the given day.
                    if (System.DateTime.Compare(end.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        var temp = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        endDate = temp;
                    }
                }
                parameters.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The item class is matched by prefix through the trailing "%", so a parent class
                // code takes in its sub-classes' codes.
                parameters.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        /// <summary>
        /// 处理导出数据
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        protected override void HandleExportDatas(List<RptWholesaleProfitClsSummaryDTO> lst)
        {
            // The base handling runs first, and the profit rate is then recomputed for every row.
            base.HandleExportDatas(lst);
            //毛利率=毛利额/销售金额
            foreach (var i in lst)
            {

                // Zero or missing sales give 0 rather than a division. A null profit_amt gives a
                // null ratio, which the next step turns into 0. For example, sales 200 and profit
                // 50 give 0.25.
                decimal? profit_per = (i.sub_amt == 0 || i.sub_amt == null) ? 0 : (i.profit_amt / i.sub_amt);
                decimal per = 0;
                if (profit_per != null)
                {
                    per = profit_per.Value;
                }
                else
                {
                    per = 0;
                }
                // The format "0.00%" multiplies by 100, so 0.25 is written as "25.00%".
                i.profit_per = per.ToString("0.00%");
            }
        }

        /// <summary>
        /// 处理导出总和数据
        /// </summary>
        /// <param name="sum"></param>
        protected override void HandleExportSumDatas(RptWholesaleProfitClsSummaryDTO sum)
        {
            // The totals row gets the same rule, using the summed sales and profit, so its rate is
            // a weighted rate rather than an average of the row rates.
            decimal? profit_per = (sum.sub_amt == 0 || sum.sub_amt == null) ? 0 : (sum.profit_amt / sum.sub_amt);
            decimal per = 0;
            if (profit_per != null)
            {
                per = profit_per.Value;
            }
            else
            {
                per = 0;
            }
            sum.profit_per = per.ToString("0.00%");
        }
    }
}
