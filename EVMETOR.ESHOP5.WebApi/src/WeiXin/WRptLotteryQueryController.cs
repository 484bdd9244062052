/*
 * Web API controller for lottery winning records: BaseReportController supplies the report queries
 * over LWinningRecordDTO, and this class adds two POST actions that cast the inherited ReportAS
 * back to WRptLotteryQueryAppService, one to cash a batch of prizes and one to list lottery
 * activities.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.WeiXin
{
    public class WRptLotteryQueryController : BaseReportController<LWinningRecordDTO>
    {
        public WRptLotteryQueryController() :
            base(new WRptLotteryQueryAppService())
        {
        }


        /// <summary>
        /// 批量兑现奖品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO CashPrize([FromBody]JObject data)
        {
            var response = new BaseResponseDTO();
            #region 参数
            // A missing body or a missing cashList each returns a failed response naming the
            // absent argument, before any service call.
            if (data == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "data");
                return response;
            }
            if (data["cashList"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "cashList");
                return response;
            }
            // Each array element becomes an LWinningRecordDTO, and the whole list goes to the
            // service in one call.
            var cashList = data["cashList"].ToObject<List<LWinningRecordDTO>>();
            // The cast expects ReportAS to be the WRptLotteryQueryAppService that this constructor
            // hands to the base.
            var result = ((WRptLotteryQueryAppService) ReportAS).CashPrize(cashList);
            // A fresh response carries the outcome: the service's Message is copied only when it
            // reports failure.
            var res = new BaseResponseDTO();
            // Failures here are not wrapped in try/catch, so exceptions from deserialization or
            // the service reach the framework.
            if (!result.Success)
            {
                res.success = false;
                res.message = result.Message;
            }
            return res;
            #endregion
        }

        /// <summary>
        /// 查询抽奖活动名称
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<List<LotteryActivityDTO>> GetLotteryActivities([FromBody]JObject data)
        {
            var result = ((WRptLotteryQueryAppService)ReportAS).GetLotteryActivities();
            return new QueryOneResponseDTO<List<LotteryActivityDTO>>() {data = result };
        }


    }
}
