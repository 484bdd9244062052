/*
 * Feeds the grouped-report base class with a breakage summary grouped by reason. It provides
 * summed quantity and amount, the grouping and sort fields, and SQL parameters built from request
 * conditions. GetParams uses the same date range and prefix filters as the per-item breakage
 * summary, so a change to one usually belongs in both.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损单查询-汇总统计
    /// </summary>
    public partial class RptBreakageQuerySumGroupAppService : EVMETOR.ESHOP5.Application.Core.BaseGroupReportAppService<RptBreakageQuerySumDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        /// <summary>
        /// Returns reason as the only grouping field.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "reason" };
        }

        /// <summary>
        /// Returns an empty list, adding no order-by fields of its own. The default sort below
        /// names reason.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> ls = new List<string>();
            return ls;
        }

        protected override string GetDefaultSort()
        {
            return "reason";
        }

        /// <summary>
        /// 后台获取sql语句
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> Params = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // The defaults span year 1900 to year 9999, so a missing, blank or unconvertible date
            // leaves that side of the range open. Both date parameters are added in every case.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //从这里取日志流水里面的日期区间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // The value is read as a trimmed string to reject blanks, then again as a nullable
                // date.
                DateTime? conditionBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (conditionBeginDate != null)
                {
                    beginDate = conditionBeginDate.Value;
                }
            }
            Params.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? conditionEndDate = conditions["endDate"].ToObject<DateTime?>(); ;
                if (conditionEndDate != null)
                {
                    //判断如果用户选择的日期是今天,则需要重新赋值,根据系统服务获取最新日志数据
                    if (DateTime.Compare(conditionEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end day of today or later, with a time supplied, stops the range at
                        // that time. Without a time, today falls to the end-of-day branch.
                        endDate = time.Value;
                    }
                    else
                    {
                        // For example, midnight of day D becomes D 23:59:59. A value carrying
                        // 10:00 would become 09:59:59 of the next day.
                        endDate = conditionEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            Params.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // A trailing % makes each filter a prefix match, so "01" becomes "01%". Missing or
                // blank filters add no parameter.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return Params;
        }
    }
}
