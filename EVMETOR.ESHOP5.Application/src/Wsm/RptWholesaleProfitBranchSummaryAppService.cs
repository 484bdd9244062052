/*
 * Supplies the totals row, default ordering, SQL parameters and export formatting for a wholesale
 * gross-profit report summed per branch. GetParams builds optional date and branch-prefix
 * parameters. HandleExportDatas and HandleExportSumDatas replace profit_per on every row and on
 * the totals with profit_amt / sub_amt, formatted as a two-decimal percentage string.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发毛利分析表(门店汇总)的应用服务
    /// </summary>
    public partial class RptWholesaleProfitBranchSummaryAppService: BaseReportAppService<RptWholesaleProfitBranchSummaryDTO>
    {
        /// <summary>
        /// 要算总和的字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The totals' profit_per is computed from the summed columns, guarded to 0 when total
            // sales are zero, and cast to varchar to fit the string-typed DTO property.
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
            // A filter produces a parameter only when its key is present and its trimmed text is
            // non-empty. A start date that converts to null falls back to a bound far in the past.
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
                    // An end date on or after today, when a snapshot time is supplied, is replaced
                    // by that time. Earlier dates are extended to 23:59:59 so the whole day is
                    // included.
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
                // The trailing "%" makes the branch filter a prefix match.
                parameters.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }



        /// <summary>
        /// 处理导出数据
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        protected override void HandleExportDatas(List<RptWholesaleProfitBranchSummaryDTO> lst)
        {
            // After the base processing, each row's rate is recomputed from its own sales and
            // profit.
            base.HandleExportDatas(lst);
            //毛利率=毛利额/销售金额
            foreach (var i in lst)
            {
                // Sales that are zero or null yield 0, and a null profit_amt yields null, which
                // becomes 0 below. Sales 400 with profit 100 give 0.25.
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
                // "0.00%" scales by 100, so 0.25 becomes "25.00%" and a zero rate becomes "0.00%".
                i.profit_per = per.ToString("0.00%");
            }
        }


        /// <summary>
        /// 处理导出总和数据
        /// </summary>
        /// <param name="sum"></param>
        protected override void HandleExportSumDatas(RptWholesaleProfitBranchSummaryDTO sum)
        {
            // The totals use the summed amounts, so a branch with larger sales weighs more in the
            // overall rate.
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
