using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class MMRptMonthSaleSumAppservice : BasePhoneReportAppService<MRptMonthSaleSumDTO>
    {
        #region 数据查询sql


        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? now = System.DateTime.Now;
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? startTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime queryStartTime = new DateTime(1900, 1, 1);

                if (startTime.HasValue)
                {
                    queryStartTime = startTime.Value;
                }
                // Only the date part is sent, so any time of day in beginDate is dropped.
                parms.Add(new SqlParameter("@beginDate", queryStartTime.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? queryEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime queryEndTime = new DateTime(9999, 1, 1);

                if (queryEndDate.HasValue)
                {
                    // An end date of today or later is capped at now. Since only the date part is
                    // sent below, this just yields today's date.
                    if (DateTime.Compare(queryEndDate.Value, System.DateTime.Now) >= 0 && now != null)
                    {
                        queryEndTime = now.Value;
                    }
                    else
                    {
                        if (queryEndDate.Value.TimeOfDay.Ticks > 0)
                        {
                            queryEndTime = queryEndDate.Value;
                        }
                        else
                        {
                            queryEndTime = queryEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }

                // Formatting to yyyy-MM-dd discards the 23:59:59 stretch. For example, a stretched
                // 2024-03-05 23:59:59 is sent as "2024-03-05".
                parms.Add(new SqlParameter("@endDate", queryEndTime.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A % is appended for a prefix match. Size 8 cuts longer values.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }

            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return String.Empty;
        }
        #endregion
    }


}
