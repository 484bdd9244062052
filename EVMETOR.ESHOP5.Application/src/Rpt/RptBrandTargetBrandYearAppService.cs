/*
 * Supplies the yearly brand target report's default sort and its query parameters. The monthly
 * brand service reuses this class's row SQL, so parameter names here and there must stay aligned.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
        public partial class RptBrandTargetBrandYearAppService : BaseReportAppService<RptBrandTargetBrandYearDTO>
        {
        protected override string GetDefaultSort()
            {
                return "code_id";
            }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // A non-blank item_brand is trimmed and bound as @code_id with no wildcard; year_month
            // is handled the same way. Each parameter is added only when present.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@code_id", conditions["item_brand"].ToObject<string>().Trim() ));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return sqlParameters;
        }
        }

}
