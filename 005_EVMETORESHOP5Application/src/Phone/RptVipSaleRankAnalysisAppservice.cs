namespace EVMETOR.ESHOP5.Application.Phone
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Core.Service;
    #endregion using

    /// <summary>
    /// Sales ranking report for members. Only the filter parameters are built here; the base class
    /// supplies the query.
    /// </summary>
    public class RptVipSaleRankAnalysisAppservice : BasePhoneReportAppService<RptVipSaleRankAnalysisDTO>
    {
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? now = DateTime.Now;
            List<SqlParameter> list = new List<SqlParameter>();
            // rank_type is required: a missing or blank value throws before any parameter is
            // built, so no query runs without it.
            if (!conditions.ContainsKey("rank_type") || string.IsNullOrEmpty(conditions["rank_type"].ToObject<string>().Trim())) { throw new Exception("请选择要查询的目标类型！"); }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that is not blank but is still read as null falls back to 1900-01-01,
                // which leaves the range open at the start.
                DateTime? nullable = conditions["beginDate"].ToObject<DateTime?>();
                DateTime datetime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nullable.HasValue)
                {
                    datetime = nullable.Value;
                }
                list.Add(new SqlParameter("@beginDate", datetime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? nullable2 = conditions["endDate"].ToObject<DateTime?>
                ();
                // A null end date falls back to 9999-01-01, which leaves the range open at the
                // end.
                DateTime datetime2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nullable2.HasValue)
                {
                    // An end date at or after the current moment is capped to now, so the range
                    // never reaches into the future.
                    if ((DateTime.Compare(nullable2.Value, DateTime.Now) >= 0) && now.HasValue)
                    {
                        datetime2 = now.Value;
                    }
                    else
                    {
                        DateTime time = nullable2.Value;
                        // An end value that already has a time of day is kept as given. Only a
                        // bare date is stretched to the end of that day.
                        if (time.TimeOfDay.Ticks > 0) { datetime2 = nullable2.Value; }
                        else
                        {
                            DateTime time2 = nullable2.Value;
                            DateTime time3 = time2.AddHours(23.0);
                            // A bare date becomes 23:59:59 of the same day, for example 2020-03-05
                            // 00:00 becomes 2020-03-05 23:59:59.
                            datetime2 = time3.AddMinutes(59.0).AddSeconds(59.0);
                        }
                    }
                }
                list.Add(new SqlParameter("@endDate", datetime2) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the branch number into a prefix match. The size of 8 limits
                // the parameter to 8 characters, including the %.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return list;
        }

        /// <summary>
        /// An empty sort means no default order column is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

    }
}
