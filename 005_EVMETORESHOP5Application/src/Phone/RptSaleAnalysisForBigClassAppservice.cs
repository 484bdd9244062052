using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleAnalysisForBigClassAppservice : BasePhoneReportAppService<RptSaleAnalysisForBigClassDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? dtNow = DateTime.Now;

            var paramList = new List<SqlParameter>();

            // Sent on every call with a fixed value.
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
                    // An end value at or after the current time is cut to now. A value that
                    // carries a time of day is kept as it is. A bare date is extended to 23:59:59.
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
                // Size 8 limits the value sent to 8 characters, and the appended % counts toward
                // that limit.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // With no store given, % matches every store number.
                paramList.Add(new SqlParameter("@branch_no", "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the category number.
                paramList.Add(new SqlParameter("@cls_no", conditions["cls_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            return paramList;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
