/*
 * Builds the SQL parameters for the expired-order report from its filter conditions. A parameter
 * is added only for each condition that is present and not blank after trimming. The begin and end
 * dates become bounds with fallbacks. branch_no, supcust_no and sheet_no are trimmed and passed
 * with a trailing % wildcard.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptExpiredOrderQueryAppService : BaseReportAppService<RptExpiredOrderQueryDTO>
    {

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var pars = new List<SqlParameter>();


            // A whitespace-only value counts as absent.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintDate = conditions["beginDate"].ToObject<DateTime?>();
                // This far-past fallback replaces a null conversion result.
                DateTime beginstDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begintDate != null) beginstDate = (DateTime)begintDate;
                pars.Add(new SqlParameter("@beginDate", beginstDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endsDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is today or later and a time is given, that time is the
                    // bound; otherwise it is the last second of the given day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                        endsDate = (DateTime)time;
                    else
                        endsDate = ((DateTime)endDate).AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
                // An end date that converts to null still adds @endDate, set to the far-future
                // fallback.
                pars.Add(new SqlParameter("@endDate", endsDate));
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            // Example: a sheet_no of "AB12" is sent as "AB12%".
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            // Only conditions that were supplied appear, so the list can be empty.
            return pars;
        }
    }
}
