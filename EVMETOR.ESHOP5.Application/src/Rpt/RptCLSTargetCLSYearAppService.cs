/*
 * Supplies the yearly category target report's default sort and query parameters, built the same
 * way as in the monthly category service.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptCLSTargetCLSYearAppService : BaseReportAppService<RptCLSTargetCLSYearDTO>
    {
        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // The trailing % turns the code into a prefix pattern under LIKE, so a code also
            // selects every longer code beginning with it. year_month gets no wildcard and is
            // added only when non-blank.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return sqlParameters;
        }
    }

}
