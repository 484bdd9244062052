/*
 * Serves the sales flow detail report through the grouped report controller base, and adds
 * QueryPos to fetch one receipt by its flow number. QueryPos checks the body and flow_no, then
 * passes the number and the caller's operator, branch, trade type and area context to
 * RptSaleFlowHisAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 销售流水明细
    /// </summary>
    public class RptSaleFlowHisController : BaseGroupReportController<RptSaleFlowHisDTO>
    {
        public RptSaleFlowHisController() : base(new RptSaleFlowHisAppService()) { }

        /// <summary>
        /// 销售流水查询小票
        /// </summary>
        /// <param name="data">参数</param>
        /// <returns>结果信息</returns>
        [HttpPost]
        public JObject QueryPos([FromBody]JObject data)
        {
            var result = new JObject();

            if (data == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return result;
            }
            // An explicit JSON null passes this check, because Json.NET returns a null-typed token
            // rather than C# null. In that case flowNo becomes null.
            if (data["flow_no"] == null)
            {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", string.Format(Message.ArgNull, "flow_no")));
                return result;
            }

            var message = "";

            var flowNo = data["flow_no"].ToObject<string>();

            var dto = (GroupAS as RptSaleFlowHisAppService).QueryPos(flowNo, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo, ref message);
            // The service signals a miss by returning null and fills message through ref.
            if (dto == null) {
                result.Add(new JProperty("success", false));
                result.Add(new JProperty("message", message));

                return result;
            }

            // A successful response carries only data, with no success property.
            result.Add(new JProperty("data", JObject.FromObject(dto)));

            return result;
        }
    }
}
