using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service whose query comes from the base class; this type supplies only the total row,
    /// the default sort and the parameters.
    /// </summary>
    public class RptDayProfitAnalysisSideAppService : BaseReportAppService<RptDayProfitAnalysisSideDTO>
    {
        protected override string GetSumSqlString()
        {
            // The total row sums only these four columns; avg_percent is not totalled here.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();

            //表示不限日期
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // These two defaults stand for an open range and are used whenever a date filter is
            // missing, blank or does not parse.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A missing or blank key keeps the default; ToObject on a key whose value is not a
            // date string may throw before the null check runs.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin != null)
                {
                    beginDate = begin.Value;
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var end = conditions["endDate"].ToObject<DateTime?>();
                if (end != null)
                {
                    // An end date of today or later, when the caller gives a cut-off time, ends at
                    // that time rather than at the end of the day.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A past end date covers the whole day up to 23:59:59, e.g. 2 March
                        // becomes 2 March 23:59:59.
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, so "01" matches every branch number
                // starting with "01".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // Sale way is matched exactly, with no wildcard added.
                paramList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
