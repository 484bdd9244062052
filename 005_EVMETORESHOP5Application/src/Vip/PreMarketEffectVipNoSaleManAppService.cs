using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Marketing-effect report totalled over all members, not split by salesperson. The service
    /// field is set up here but not read in this class.
    /// </summary>
    public class PreMarketEffectVipNoSaleManAppService : BaseReportAppService<PreMarketEffectVipNoSaleManDTO>
    {
        private IVipSettingService _sysVipSet;

        public PreMarketEffectVipNoSaleManAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// The rate is averaged, not summed. Adding up per-row rates would give a figure that grows
        /// with the number of rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(gift_cnt) AS gift_cnt, sum(sale_cnt) as sale_cnt, sum(sale_amount) as sale_amount, avg(gift_rate) as gift_rate";
        }

        /// <summary>
        /// Builds only the SQL parameters whose condition is present and not blank, so the caller's
        /// SQL must only refer to parameters that were added.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // A missing or blank key adds no @beginDate. A value that parses to null falls back to
            // 1900-01-01, so it does not limit the range.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begin.HasValue)
                {
                    dtBegin = begin.Value;
                }
                parms.Add(new SqlParameter("@beginDate", dtBegin));
            }
            // An end date of today or later is capped at the supplied time when there is one.
            // Earlier days are stretched to 23:59:59 so the whole day is included. For example,
            // midnight on a past day becomes 23:59:59 that same day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                // Used only when the value parses to null, so the end bound does not limit the
                // range.
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtEnd = time.Value;
                    }
                    else
                    {
                        dtEnd = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", dtEnd));
            }
            // The trailing "%" makes this a prefix match in SQL LIKE, so "P01" matches "P0123".
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }

        /// <summary>
        /// Newest plans come first when the caller gives no sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "plan_no desc";
        }
    }
}
