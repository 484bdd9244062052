namespace EVMETOR.ESHOP5.Application.Phone
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    #region 客户销售统计
    /// <summary>
    /// 客户销售统计APP
    /// </summary>
    public class RptCustomerConsumeAnalysisAppService : BasePhoneReportAppService<RptCustomerConsumeAnalysisDTO>
    {
        #region 获得参数值
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>参数</returns>
        [Throw(ExceptionMessage = "客户销售统计参数获取异常")]
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once so the end-date clamp below uses a single "now".
            DateTime? serverTime = new DateTime?(DateTime.Now);
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))  //录单开始日期
            {
                DateTime? tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmpDate.HasValue)
                {
                    beginDate = tmpDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) //录单结束日期
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tmpDate != null)
                {
                    // An end date now or in the future is clamped to the current time.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now) >= 0 && serverTime.HasValue)
                    {
                        endDate = serverTime.Value;
                    }
                    else if (tmpDate.Value.TimeOfDay.Ticks > 0) //HH:mm:ss不为0
                    {
                        endDate = tmpDate.Value;
                    }
                    else //HH:mm:ss为0，取当天23:59:59
                    {
                        DateTime tmpEndDate = tmpDate.Value;
                        endDate = tmpEndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //机构代码
            {
                // Size 8 truncates the bound value to 8 characters including the trailing %, so a
                // branch prefix longer than 7 characters loses its wildcard.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return parameters;
        }
        /// <summary>
        /// 排序方式
        /// 非手机端，返回空；手机端，默认排序方式
        /// </summary>
        /// <returns>排序方式</returns>
        protected override string GetDefaultSort()
        {
            // Empty means no default ordering is supplied for this report.
            return string.Empty;
        }
        #endregion
    }
    #endregion
}
