/*
 * Supplies the daily category profit report's default sort and its parameters. Date bounds are
 * always supplied, falling back to far-past and far-future values. Branch, category and sale-way
 * parameters exist only when they are filled in.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptDayProfitAnalysisClassAppService : BaseReportAppService<RptDayProfitAnalysisClassDTO>
    {

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // These fallback bounds apply when a date is missing or blank, so @beginDate and
            // @endDate are always present.
            DateTime dt1 = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime dt2 = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                if (time1.HasValue)
                {
                    dt1 = time1.Value;
                }

            }
            sqlParameters.Add(new SqlParameter("@beginDate", dt1));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["endDate"].ToObject<DateTime?>();
                if (time1.HasValue)
                {
                    //如果是搜索当天的数据，将时间控制为到查询时间
                    if (DateTime.Compare(time1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dt2 = time.Value;
                    }
                    else
                    {
                        dt2 = time1.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

            }
            sqlParameters.Add(new SqlParameter("@endDate", dt2));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch and category codes get a trailing % for prefix matching under LIKE;
                // sale_way is passed exactly as typed.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return sqlParameters;
        }
    }
}
