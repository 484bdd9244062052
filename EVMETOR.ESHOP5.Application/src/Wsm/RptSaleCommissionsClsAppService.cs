/*
 * Report service whose rows carry salesperson and item category. It gives the framework three
 * summed money columns, a sort on order_man, and SQL parameters built from the posted conditions.
 * Only the date bounds and an operator filter are turned into parameters, and each is added only
 * when its condition is present and not blank.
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
    public partial class RptSaleCommissionsClsAppService : BaseReportAppService<RptSaleCommissionsClsDTO>
    {
        #region 产生SQL语句
        /// <summary>
        /// Sums sales amount, dpfm_amt and profit under their own names, which match the Decimal?
        /// properties of RptSaleCommissionsClsDTO.
        /// </summary>
        protected override string GetSumSqlString()
        {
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
            List<SqlParameter> sqlparams = new List<SqlParameter>();
            // Trim is called on the converted string without a null check, so a present key is
            // expected to hold a non-null string value.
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
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endtime = conditions["endDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endtime != null)
                {
                    // With an end date of today or later and a time supplied, the range is capped
                    // at that time; otherwise it extends to 23:59:59 of the chosen day, so the
                    // whole last day is included.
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
                // The operator id becomes a prefix pattern; for example, 10 becomes 10%.
                sqlparams.Add(new SqlParameter("@operId", conditions["operId"].ToObject<string>().Trim() + "%"));
            }
            return sqlparams;
        }
        #endregion
    }
}
