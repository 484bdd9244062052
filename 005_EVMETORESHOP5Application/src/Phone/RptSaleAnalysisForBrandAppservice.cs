using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleAnalysisForBrandAppservice : BasePhoneReportAppService<RptSaleAnalysisForBrandDTO>
    {
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? dtNow = DateTime.Now;

            var paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@flag", "前台零售"));

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var paramBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    paramBeginDate = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", paramBeginDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                var paramEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end value at or after now is cut to now; one with a time of day is kept;
                    // a bare date is moved to 23:59:59.
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now) >= 0 && dtNow.HasValue)
                    {
                        paramEndDate = dtNow.Value;
                    }
                    else if (endDate.Value.TimeOfDay.Ticks > 0)
                    {
                        paramEndDate = endDate.Value;
                    }
                    else
                    {
                        paramEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramList.Add(new SqlParameter("@endDate", paramEndDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 limits the sent value, including the appended %, to 8 characters.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // With no store given, % matches all stores.
                paramList.Add(new SqlParameter("@branch_no", "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("brand_id") && !string.IsNullOrEmpty(conditions["brand_id"].ToObject<string>().Trim()))
            {
                // Prefix match on the brand id.
                paramList.Add(new SqlParameter("@brand_id", conditions["brand_id"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            return paramList;
        }
    }
}
