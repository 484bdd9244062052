/*
 * Supplies the monthly category target report's default sort on code_id and its query parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
        public partial class RptCLSTargetCLSMonthAppService : BaseReportAppService<RptCLSTargetCLSMonthDTO>
        {
        protected override string GetDefaultSort()
            {
                return "code_id";
            }

            protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime?time)
            {
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                // The category code gets a trailing %, so under LIKE it matches every code
                // starting with it; for example, 01 matches 0101. year_month is passed as typed.
                // Each parameter exists only when its condition is non-blank.
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    sqlParameters.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
                }
                if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
                {
                    sqlParameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
                }
            return sqlParameters;
            }
        }
}
