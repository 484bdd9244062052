/*
 * Supplies the totals-row expressions, default sort and SqlParameter list for the wholesale profit
 * report by season. Parameters are added only for keys that are present and non-blank, so
 * @beginDate, @endDate, @branch_no and @season_no must appear in the query under the same
 * conditions. Branch and season codes become prefix patterns, and the end date is widened to cover
 * its whole day.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptWholesaleProfitSeasonSummaryAppService : BaseReportAppService<RptWholesaleProfitSeasonSummaryDTO>
    {

        /// <summary>
        /// profit_per is summed profit over summed sales, or 0 when sales total 0. It is converted
        /// to varchar for the string DTO property.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !(string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime defaultBeginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate != null)
                {
                    defaultBeginDate = beginDate.Value;
                }
                paras.Add(new SqlParameter("@beginDate", defaultBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !(string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime defaultEndDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate != null)
                {
                    //特殊处理当日的数据，如果为当日，则直接传入当前时间
                    if (DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        // An end date of today or later, with a time supplied, ends the range at
                        // that time.
                        defaultEndDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates reach 23:59:59 of that day, so the inclusive bound
                        // keeps the whole day.
                        defaultEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", defaultEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !(string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_no") && !(string.IsNullOrEmpty(conditions["season_no"].ToObject<string>().Trim())))
            {
                // The trimmed season code plus % matches every season number starting with it.
                paras.Add(new SqlParameter("@season_no", conditions["season_no"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }


    }
}
