/*
 * Reads lottery winning records, redeems prizes and lists lottery activities through a remote mall
 * service client rather than report SQL. Query, CashPrize and GetLotteryActivities each check the
 * shop id and load the private key and offset. Each then writes these and the test flag into the
 * static MSConfig, attaches the two Newtonsoft.Json handlers to a new service object and invokes
 * it. Query maps the returned page into LWinningRecordDTO rows with running row numbers and
 * formatted times, and writes the server's total into conditions under #__total. CashPrize reports
 * failure through a Result, while Query throws.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using JALVINO.Mall.Service;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WRptLotteryQueryAppService : BaseReportAppService<LWinningRecordDTO>
    {
        /// <summary>
        /// The SQL hooks return empty text because Query and CreateReportSum are overridden to
        /// fetch data from the remote service.
        /// </summary>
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

        /// <summary>
        /// There is no totals row; the sum object only carries the current time.
        /// </summary>
        public override EVMETOR.ESHOP5.Application.Core.ReportSumDTO<LWinningRecordDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return new EVMETOR.ESHOP5.Application.Core.ReportSumDTO<LWinningRecordDTO>() { time = DateTime.Now };
        }

        public override List<LWinningRecordDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid", string.Empty, false);
            // Only an eight-character shop id starting with 5 passes. An empty id, one of another
            // length or one with another first character throws with a message that lottery is not
            // supported.
            if (string.IsNullOrEmpty(shopId) || shopId.Length != 8 || !shopId.StartsWith("5"))
            {
                throw new Exception("系统未启用微商城3.0，不支持抽奖功能！");
            }
            string privateKey = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretKey", "YOUR_PRIVATE_SECRET_KEY", false);
            string privateOffset = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretOffset", "YOUR_PRIVATE_SECRET_OFFSET", false);

            // Test mode needs member_code_test to be exactly 1. MSConfig is assigned through its
            // type, so every caller in the process shares these values. Each entry point here sets
            // them again just before it invokes its service.
            MSConfig.IsTest = _sysSetSrv.GetSystemValByVarId("member_code_test", string.Empty, false) == "1";
            MSConfig.ShopId = shopId;
            MSConfig.PrivateKey = privateKey;
            MSConfig.IV = privateOffset;

            WinningRecordRequest request = new WinningRecordRequest();
	            // An empty activity or prize string leaves that request field unset, so no filter
	            // is sent for it.
	            if (conditions.ContainsKey("actName"))
	            {
	                var str = conditions["actName"].ToObject<string>();
	                if(!string.IsNullOrEmpty(str))
	                {
	                    request.activityAgg = str; 
	                }
	            }

	            if (conditions.ContainsKey("prize"))
	            {
	                var str = conditions["prize"].ToObject<string>();
	                if(!string.IsNullOrEmpty(str))
	                {
	                    request.prizeItemAgg = str;   
	                }
	            }

	            // cashStatus and userPhone are copied whenever their key exists, even when blank.
	            // The status text is converted with TryInt.
	            if (conditions.ContainsKey("cashStatus"))
	            {
	                request.cashStatus = conditions["cashStatus"].ToObject<string>().TryInt();   
	            }
	            if (conditions.ContainsKey("userPhone"))
	            {
	                request.userPhone = conditions["userPhone"].ToObject<string>();   
	            }
            // Pages are fixed at 50 rows, and the page number comes from endPosition alone. For
            // example, endPosition 100 gives page 2, 75 gives page 1, and 30 gives 0, which the
            // next line raises to 1.
            request.pageSize = 50;
            if (beginPosition.HasValue && endPosition.HasValue&&endPosition.Value>0)
            {
               request.pageNumber = endPosition.Value / request.pageSize;
            }
            if (request.pageNumber <= 0) { request.pageNumber = 1; }

            LWinningRecordService service = new LWinningRecordService();
            // These handlers supply Newtonsoft.Json conversion for the request and the reply of
            // this service object.
            service.SerializeObjectCompleted += service_SerializeObjectCompleted;
            service.DeserializeObjectCompleted += service_DeserializeObjectCompleted;

            MInvokeResult result= service.Invoke(request);
            if(!result.Success)
            {
                // A failed call surfaces as an exception carrying the service's message.
                throw new Exception(result.Message);
            }
            WinningRecordPageResponse data = result.Result as WinningRecordPageResponse;

            List<LWinningRecordDTO> list = new List<LWinningRecordDTO>();
            // With no records the list is empty and #__total is not set.
            if (data.records == null) { return list; }
            // Row numbers continue across pages; for example, page 2 starts at (2 - 1) * 50 + 1 =
            // 51.
            int rn = (request.pageNumber- 1) * request.pageSize +1;

            foreach (LWinningRecordIndex item in data.records)
            {
                LWinningRecordDTO m = new LWinningRecordDTO();
                m.id = item.id;
                m.activityId = item.activityId;
                m.lotteryActivityId = item.lotteryActivityId;
                m.lotteryRecordId = item.lotteryRecordId;
                m.cardId = item.cardId;
                m.cashStatus = item.cashStatus;
                m.cashTime = item.cashTime;
                m.prizeItemName = item.prizeItemName;
                m.prizeValue = item.prizeValue;
                m.userPhone = item.userPhone;
                m.createdTime = item.createdTime;

                m.deliveryType = item.deliveryType;
                m.receiverName = item.receiverName;
                m.receiverPhone = item.receiverPhone;
                m.receiverAddresss = item.receiverAddresss;

                // Both times arrive as millisecond Unix timestamp text, and the raw values are
                // also kept in cashTime and createdTime.
                m.CashTimeString = GetDateTimeFromUnixTimestamp(item.cashTime);
                m.CreatedTimeString = GetDateTimeFromUnixTimestamp(item.createdTime);

                m.rn = rn++;
                list.Add(m);
            }

            // Stores the server's total row count in conditions. Dictionary.Add throws if #__total
            // is already present, so one conditions dictionary can pass through Query only once.
            conditions.Add("#__total", JToken.FromObject(data.total));

            return list;
        }
        ISysSettingService _sysSetSrv = new SysSettingService();

        /// <summary>
        /// Redeems the given winning records in one batch call, using the same shop check and
        /// MSConfig setup as Query. Each id and lotteryActivityId is parsed as a long, and text
        /// that does not parse becomes 0 instead of failing.
        /// </summary>
        public Result CashPrize(List<LWinningRecordDTO> listCash)
        {
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid", string.Empty, false);
            if (string.IsNullOrEmpty(shopId) || shopId.Length != 8 || !shopId.StartsWith("5"))
            {
                throw new Exception("系统未启用微商城3.0，不支持抽奖功能！");
            }
            string privateKey = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretKey", "YOUR_PRIVATE_SECRET_KEY", false);
            string privateOffset = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretOffset", "YOUR_PRIVATE_SECRET_OFFSET", false);

            MSConfig.IsTest = _sysSetSrv.GetSystemValByVarId("member_code_test", string.Empty, false) == "1";
            MSConfig.ShopId = shopId;
            MSConfig.PrivateKey = privateKey;
            MSConfig.IV = privateOffset;

            List<LExchangePrize> list = new List<LExchangePrize>();
            foreach (var item in listCash)
            {
                LExchangePrize m = new LExchangePrize();
                long v = 0;
                long.TryParse(item.id, out v);
                m.id = v;
                v = 0;
                long.TryParse(item.lotteryActivityId, out v);
                m.lotteryActivityId = v;
                list.Add(m);
            }
            BatchExchangePrizeService service = new BatchExchangePrizeService();
            service.SerializeObjectCompleted += service_SerializeObjectCompleted;
            service.DeserializeObjectCompleted += service_DeserializeObjectCompleted;

            MInvokeResult result = service.Invoke(list);
            // On success the new Result is returned as constructed. Only a failed call sets
            // StateCode to Error and copies the service message.
            Result r = new Core.Result();
            if (!result.Success)
            {
                r.StateCode = Core.StateCode.Error;
                r.Message = result.Message;
            }
            return r;
        }

        /// <summary>
        /// Lists lottery activities with their prize items. Unlike Query, a failed shop id check
        /// returns an empty list rather than throwing.
        /// </summary>
        public List<LotteryActivityDTO> GetLotteryActivities()
        {
            List<LotteryActivityDTO> list = new List<LotteryActivityDTO>();
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid", string.Empty, false);
            if (string.IsNullOrEmpty(shopId) || shopId.Length != 8 || !shopId.StartsWith("5"))
            {
                return list;
            }
            string privateKey = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretKey", "YOUR_PRIVATE_SECRET_KEY", false);
            string privateOffset = _sysSetSrv.GetSystemValByVarId("wxsf_privateSecretOffset", "YOUR_PRIVATE_SECRET_OFFSET", false);

            MSConfig.IsTest = _sysSetSrv.GetSystemValByVarId("member_code_test", string.Empty, false) == "1";
            MSConfig.ShopId = shopId;
            MSConfig.PrivateKey = privateKey;
            MSConfig.IV = privateOffset;

            LActivityService service = new LActivityService();
            service.SerializeObjectCompleted += service_SerializeObjectCompleted;
            service.DeserializeObjectCompleted += service_DeserializeObjectCompleted;

            MInvokeResult result = service.Invoke(null);
            // The as cast gives null when Result is not a list of activities, and the next line
            // turns that into an empty result.
            List<JALVINO.Mall.Service.Model.Web.LotteryActivity> data = result.Result as List<JALVINO.Mall.Service.Model.Web.LotteryActivity>;
            if (data == null || data.Count == 0) { return list; }
            
            foreach (JALVINO.Mall.Service.Model.Web.LotteryActivity item in data)
            {
                LotteryActivityDTO m = new LotteryActivityDTO();
                m.activityAgg = item.activityAgg;
                m.activityName = item.activityName;
                // prizeItems is always a list, left empty when the activity has no prize items.
                m.prizeItems = new List<LItemDTO>();
                if (item.prizeItems != null && item.prizeItems.Count > 0)
                {
                    foreach (LItem d in item.prizeItems)
                    {
                        LItemDTO n = new LItemDTO();
                        n.prizeItemAgg = d.prizeItemAgg;
                        n.name = d.name;
                        m.prizeItems.Add(n);
                    }
                }
                list.Add(m);
            }

            return list;
        }

        /// <summary>
        /// JSON hooks attached to each service object: this one turns text plus a target type into
        /// an object, and the next turns an object into JSON text.
        /// </summary>
        object service_DeserializeObjectCompleted(string arg1, Type arg2)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(arg1, arg2);
        }

        string service_SerializeObjectCompleted(object arg)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(arg);
        }

        /// <summary>
        /// Reads millisecond Unix time text and formats it as yyyy-MM-dd HH:mm:ss. Null, empty,
        /// unparsable, zero or negative input returns an empty string. For example, 1000 gives the
        /// epoch's local time plus one second.
        /// </summary>
        private string GetDateTimeFromUnixTimestamp(string value)
        {
            if (value == null || value.Length == 0) { return string.Empty; }
            long longValue = 0;
            long.TryParse(value, out longValue);
            if (longValue <= 0) { return string.Empty; }
            // The epoch is converted to local time once, so adding the milliseconds yields a local
            // clock reading.
            DateTime timeStampStartTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            timeStampStartTime = timeStampStartTime.AddMilliseconds(longValue);
            return timeStampStartTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
