using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The same report as the overall one, but grouped by salesperson (sale_id), with subtotals per
    /// group.
    /// </summary>
    public class PreMarketEffectVipSaleManAppService : BaseGroupReportAppService<PreMarketEffectVipSaleManDTO>
    {
        private IVipSettingService _sysVipSet;

        public PreMarketEffectVipSaleManAppService()
        {
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Unlike the overall report there is no gift_rate total here, because a rate cannot be
        /// added up across salespeople.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(gift_cnt) AS gift_cnt, sum(sale_cnt) as sale_cnt, sum(sale_amount) as sale_amount";
        }

        /// <summary>
        /// Same date and plan rules as the overall report, plus a salesperson filter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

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
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end.HasValue)
                {
                    // A current or future end date uses the supplied time, and a past one is
                    // extended to 23:59:59.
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
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrEmpty(conditions["plan_name"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }

            // Prefix match on the salesperson, like the plan filters.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return parms;
        }

        /// <summary>
        /// Sorts by sale_id first, so each salesperson's rows stay together under the grouping
        /// below.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_id,plan_no desc";
        }

        /// <summary>
        /// Group and order fields are kept the same, so each group's rows arrive together.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "sale_id" };
        }

        protected override List<string> GetOrderByFields()
        {
            return new List<string>() { "sale_id" };
        }

        /// <summary>
        /// These keys must match the DTO property names that receive each group's subtotals.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>() { { "gift_cnt", new SumExpression("SUM(gift_cnt)") }
                                                            ,{ "sale_cnt", new SumExpression("SUM(sale_cnt)") }
                                                            ,{ "sale_amount", new SumExpression("SUM(sale_amount)") }
            };
        }
    }
}
