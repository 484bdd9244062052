using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 当日销售金额查询
    /// </summary>
    public class RptSalesAmountOfToDayQueryAppservice : BasePhoneReportAppService<RptSalesAmountOfToDayQueryDTO>
    {
        /// <summary>
        /// Only date and branch parameters are built; other filters are ignored.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {

            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // Fallback used only when the date token converts to null.
                DateTime dtBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                DateTime? dtTime = conditions["date"].ToObject<DateTime?>();
                if (dtTime.HasValue)
                    dtBeginTime = dtTime.Value;
                // Sent as a 10-character "yyyy-MM-dd" string, so only the day counts and any time
                // is dropped; 2020-03-05 14:00 becomes "2020-03-05".
                paramList.Add(new SqlParameter("@oper_date",dtBeginTime.ToString("yyyy-MM-dd")) { SqlDbType= SqlDbType.VarChar,Size=10});
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
 
            return paramList;
        }

        protected override string GetDefaultSort()
        {
            // An empty default sort leaves the ordering to the base class.
            return string.Empty;
        }
    }
}
