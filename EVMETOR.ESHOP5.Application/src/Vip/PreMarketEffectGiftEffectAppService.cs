/*
 * Supplies the report-specific pieces that BaseReportAppService<PreMarketEffectGiftEffectDTO> asks
 * for through overrides. These are the aggregate select list for the totals row, the SQL
 * parameters built from the request's filter dictionary, and the default ordering. GetParams turns
 * each present, non-blank filter into one parameter. It widens dates to whole-day bounds and turns
 * text into prefix patterns.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PreMarketEffectGiftEffectAppService : BaseReportAppService<PreMarketEffectGiftEffectDTO>
    {
        private IVipSettingService _sysVipSet;
        public PreMarketEffectGiftEffectAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// The totals row sums send_amt and send_num over the filtered rows and keeps the same
        /// column names as aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(send_amt) as send_amt,SUM(send_num) AS send_num";
        }

        /// <summary>
        /// Adds one parameter per filter key that exists and is not null or whitespace. Absent or
        /// blank keys add nothing, so an empty dictionary yields an empty list. The time argument
        /// is consulted only for endDate.
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> paras = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                System.DateTime? beginTime = conditions["beginDate"].ToObject<System.DateTime?>();
                // This fallback applies when the text is present but converts to a null DateTime?.
                // Otherwise the supplied value is passed through unchanged, including any time of
                // day.
                System.DateTime beTime = new System.DateTime(1900, 01, 01, 00, 00, 00);
                if (beginTime.HasValue) { beTime = beginTime.Value; }
                paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beTime));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                System.DateTime? endTime = conditions["endDate"].ToObject<System.DateTime?>();
                System.DateTime eTime = new System.DateTime(9999, 01, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // When the end date is today or later and the caller gave a time, that instant
                    // becomes the upper bound. The range then stops at the given moment instead of
                    // at the end of a day that has not finished.
                    if (System.DateTime.Compare(endTime.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        eTime = time.Value;
                    }
                    else
                    {
                        // Past end dates, and any end date with no time supplied, are widened to
                        // the last second of that day. A date read as midnight becomes 23:59:59 of
                        // the same day, so records from the whole day pass an inclusive <= test.
                        eTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", eTime));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrWhiteSpace(conditions["card_id"].ToObject<string>()))
            {
                // The trimmed value gets a trailing % to form a LIKE prefix pattern, so " A01 "
                // becomes "A01%". The other text filters below follow the same rule.
                paras.Add(new System.Data.SqlClient.SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrWhiteSpace(conditions["plan_no"].ToObject<string>()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("plan_name") && !string.IsNullOrWhiteSpace(conditions["plan_name"].ToObject<string>()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@plan_name", conditions["plan_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrWhiteSpace(conditions["item_no"].ToObject<string>()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrWhiteSpace(conditions["giftcert_no"].ToObject<string>()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrWhiteSpace(conditions["sale_man"].ToObject<string>()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            // Newest plan numbers come first when the caller gives no sort.
            return "plan_no desc";
        }
    }
}
