/*
 * Serves the unusual transaction detail report plus two endpoints for its ticket price warning
 * range. SetSystemCustomConfig validates a min and a max and stores them through
 * RptUnusualSaleFlowService. GetQuerySystemConfig reads them back. Both endpoints reach the
 * service by casting ReportAS and skip the call if the cast fails.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using System;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 异常交易明细
    /// </summary>
    public class RptUnusualSaleFlowController : BaseReportController<RptUnusualSaleFlowDTO>
    {
        public RptUnusualSaleFlowController() : base(new RptUnusualSaleFlowService()) { }

        [HttpPost]
        public QueryOneResponseDTO<string> SetSystemCustomConfig([FromBody]JObject data)
        {
            var queryObj = new QueryOneResponseDTO<string>();

            try
            {
                if (data == null)
                {
                    queryObj.success = false;
                    queryObj.message = string.Format(Message.ArgNull, "data");
                    return queryObj;
                }
                if (data["min"] == null)
                {
                    queryObj.success = false;
                    queryObj.message = string.Format(Message.ArgNull, "minValue");
                    return queryObj;
                }
                if (data["max"] == null)
                {
                    queryObj.success = false;
                    queryObj.message = string.Format(Message.ArgNull, "maxValue");
                    return queryObj;
                }

                // ToObject throws on a non-numeric value or an explicit JSON null, and the catch
                // returns that error as the message.
                var min = data["min"].ToObject<decimal>();
                var max = data["max"].ToObject<decimal>();

                // Equal bounds are accepted. For example, min 50 with max 20 fails, with 50-20 in
                // the range message.
                if (max < min)
                {
                    queryObj.success = false;
                    queryObj.message = string.Format(Message.ArgOutOfRange, min + "-" + max);
                    return queryObj;
                }

                // If ReportAS is not this service, the response returns with its default success
                // flag and no message.
                var svr = ReportAS as RptUnusualSaleFlowService;
                if (svr != null)
                {
                    // success takes the service's result, while the message text is always the
                    // same.
                    queryObj.success = svr.SetSystemConfig(min, max);
                    queryObj.message = "客单价预警设置成功";
                }

                return queryObj;
            }
            catch (Exception ex)
            {
                queryObj.success = false;
                queryObj.message = ex.Message;

                return queryObj;
            }
        }

        [HttpGet]
        public QueryOneResponseDTO<object> GetQuerySystemConfig()
        {
            // success is true even when the cast fails, in which case data stays unset.
            var queryObj = new QueryOneResponseDTO<object>() { success = true };

            var svr = ReportAS as RptUnusualSaleFlowService;
            if (svr != null)
            {
                queryObj.data = svr.GetSystemConfig();
            }

            return queryObj;
        }
    }
}
