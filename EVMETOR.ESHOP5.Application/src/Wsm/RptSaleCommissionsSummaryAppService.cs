/*
 * Report service for sales commissions totalled per salesperson. It names the three money columns
 * to sum for the totals row, sorts by order_man, and maps the posted conditions to SQL parameters.
 * A date range and an operator prefix are the only filters read, and each is added only when its
 * condition exists and is not blank.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptSaleCommissionsSummaryAppService : BaseReportAppService<RptSaleCommissionsSummaryDTO>
    {
        #region 产生SQL语句
        protected override string GetSumSqlString()
        {
            // These are the same three sums as in the detail and category services, aliased to the
            // property names of RptSaleCommissionsSummaryDTO.
            return @"SUM(sum_money) AS sum_money,SUM(dpfm_amt) AS dpfm_amt,
                     SUM(profit_amt) AS profit_amt";

        }
        /// <summary>
        /// 报表按业务员排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return @"order_man asc";
        }
        #endregion

        #region 查询参数
        /// <summary>
        /// 获取SQL语句的参数
        /// 格式:
        /// var param = new SqlParameter("@CategoryName", CategoryName);
        /// return new List<SqlParameter>(){param};
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each call collects parameters in a fresh list, and an empty list is returned when no
            // condition applies.
            List<SqlParameter> sqlparams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (begintime != null)
                {
                    searchdate = begintime.Value;
                }
                sqlparams.Add(new SqlParameter("@beginDate", searchdate));
            }
            // When endDate converts to null, the far-future fallback is sent, which leaves the
            // range effectively open at the top.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endtime = conditions["endDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endtime != null)
                {
                    // Cut-off rule: a date of today or later plus a supplied time uses that time,
                    // and anything else runs to 23:59:59, so yesterday's date covers all of
                    // yesterday.
                    if (System.DateTime.Compare(endtime.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        searchdate = time.Value;
                    }
                    else
                    {
                        searchdate = endtime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlparams.Add(new SqlParameter("@endDate", searchdate));
            }
            if (conditions.ContainsKey("operId") && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                sqlparams.Add(new SqlParameter("@operId", conditions["operId"].ToObject<string>().Trim() + "%"));
            }
            return sqlparams;
        }
        #endregion
    }
}
