/*
 * Fetches a page of lottery draw records from the remote mall service for a report, instead of
 * querying SQL. Query checks the shop id, sets the shared MSConfig values, and builds an
 * LRecordRequest from conditions, converting the date range to millisecond Unix timestamps. It
 * then invokes LRecordService with Newtonsoft.Json hooks. Returned records become LRecordDTO rows
 * with running row numbers and a formatted creation time, and the total count goes back into
 * conditions under #__total. The sum object only carries the current time.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using JALVINO.Mall.Service;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using System;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WRptLotteryRecordsAppService : BaseReportAppService<LRecordDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return string.Empty;
        }

        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        public override EVMETOR.ESHOP5.Application.Core.ReportSumDTO<LRecordDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return new EVMETOR.ESHOP5.Application.Core.ReportSumDTO<LRecordDTO>() { time = DateTime.Now };
        }

        public override List<LRecordDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid", string.Empty, false);
            // Uses the same shop id rule as the winning-record report: eight characters starting
            // with 5, otherwise an exception.
            if (string.IsNullOrEmpty(shopId) || shopId.Length != 8 || !shopId.StartsWith("5"))
            {
                throw new Exception("系统未启用微商城3.0，不支持抽奖功能！");
            }
            string privateKey = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretKey", "YOUR_PRIVATE_SECRET_KEY", false);
            string privateOffset = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretOffset", "YOUR_PRIVATE_SECRET_OFFSET", false);

            // MSConfig is assigned through its type, so every caller shares these values. They are
            // set again on each Query before the service is invoked.
            MSConfig.IsTest = _sysSetSrv.GetSystemValByVarId("member_code_test", string.Empty, false) == "1";
            MSConfig.ShopId = shopId;
            MSConfig.PrivateKey = privateKey;
            MSConfig.IV = privateOffset;

            LRecordRequest request = new LRecordRequest();
            if (conditions.ContainsKey("actName"))
            {
                var str = conditions["actName"].ToObject<string>();
                if (!string.IsNullOrEmpty(str))
                {
                    request.activityAgg = str;
                }
            }
            // The userPhone condition is sent as the request's cardId, and it is copied even when
            // blank.
            if (conditions.ContainsKey("userPhone"))
            {
                request.cardId = conditions["userPhone"].ToObject<string>();
            }

            // A bound is sent only when its date key is present. A null begin date becomes today,
            // and the time of day is dropped.
            if (conditions.ContainsKey("beginDate"))
            {
                var val = conditions["beginDate"].ToObject<DateTime?>();
                if (!val.HasValue)
                {
                    val = DateTime.Today;
                }
                request.lotteryTimeStart = GetUnixTimestamp(val.Value.Date);
            }

            if (conditions.ContainsKey("endDate"))
            {
                var val = conditions["endDate"].ToObject<DateTime?>();
                if (!val.HasValue)
                {
                    DateTime now = DateTime.Today;
                    // A null end date becomes today at 23:59:59, and a given date moves to
                    // 23:59:59 of its own day, so the range includes the whole last day.
                    val = new DateTime(now.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);
                }
                else
                {
                    val = new DateTime(val.Value.Year, val.Value.Month, val.Value.Day, 23, 59, 59);
                }
                // Both bounds go from local clock time to UTC milliseconds through
                // GetUnixTimestamp.
                request.lotteryTimeEnd = GetUnixTimestamp(val.Value);
            }

            // Paging is the same as the winning-record report: 50 rows per page, page number
            // endPosition / 50, raised to 1 when that is 0.
            request.pageSize = 50;
            if (beginPosition.HasValue && endPosition.HasValue && endPosition.Value > 0)
            {
                request.pageNumber = endPosition.Value / request.pageSize;
            }
            if (request.pageNumber <= 0) { request.pageNumber = 1; }

            LRecordService service = new LRecordService();
            service.SerializeObjectCompleted += service_SerializeObjectCompleted;
            service.DeserializeObjectCompleted += service_DeserializeObjectCompleted;

            MInvokeResult result = service.Invoke(request);
            if (!result.Success)
            {
                throw new Exception(result.Message);
            }
            LRecordPageResponse data = result.Result as LRecordPageResponse;

            List<LRecordDTO> list = new List<LRecordDTO>();
            // No records means an empty list and no #__total entry.
            if (data.records == null) { return list; }
            // For page 3 the first row number is (3 - 1) * 50 + 1 = 101.
            int rn = (request.pageNumber - 1) * request.pageSize + 1;

            foreach (LRecordIndex item in data.records)
            {
                LRecordDTO m = new LRecordDTO();
                m.cardId = item.cardId;

                m.createdTime = item.createdTime;
                m.remark = item.remark;
                m.CreatedTimeString = GetDateTimeFromUnixTimestamp(item.createdTime);
                m.rn = rn++;
                list.Add(m);
            }

            // Dictionary.Add throws if #__total already exists, so the same conditions dictionary
            // cannot go through Query twice.
            conditions.Add("#__total", JToken.FromObject(data.total));

            return list;
        }
        ISysSettingService _sysSetSrv = new SysSettingService();

        object service_DeserializeObjectCompleted(string arg1, Type arg2)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(arg1, arg2);
        }

        string service_SerializeObjectCompleted(object arg)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(arg);
        }

        /// <summary>
        /// Null, empty, non-numeric, zero or negative text returns an empty string. Any other value
        /// is read as milliseconds after the epoch, with the epoch converted to local time.
        /// </summary>
        private string GetDateTimeFromUnixTimestamp(string value)
        {
            if (value == null || value.Length == 0) { return string.Empty; }
            long longValue = 0;
            long.TryParse(value, out longValue);
            if (longValue <= 0) { return string.Empty; }
            DateTime timeStampStartTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            timeStampStartTime = timeStampStartTime.AddMilliseconds(longValue);
            return timeStampStartTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Returns milliseconds since the Unix epoch in UTC. ToUniversalTime treats Unspecified or
        /// Local values as local time. 62135596800000 is the millisecond count from year 1 to the
        /// Unix epoch, subtracted from the tick-based count. For example, local midnight in a UTC+8
        /// zone becomes 16:00 UTC of the previous day before the conversion.
        /// </summary>
        private long GetUnixTimestamp(DateTime time)
        {
            time = time.ToUniversalTime();
            long timeStamp = time.Ticks / TimeSpan.TicksPerMillisecond - 62135596800000L;
            return timeStamp;
        }
     }
}
