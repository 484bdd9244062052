/*
 * Exposes the RptVipRFMAnalysisLatitude report through BaseReportController, backed by a
 * RptVipRFMAnalysisLatitudeAppService. Each of the four overrides appends IsQueryByProc=true to
 * the request object before calling the base method. Unlike the PLUS sales reports, no Gvar values
 * are added. Only Query carries ValueAddedActionFilter; the other three actions are declared
 * without it.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipRFMAnalysisLatitudeController : BaseReportController<RptVipRFMAnalysisLatitudeDTO>
    {
        public RptVipRFMAnalysisLatitudeController()
            : base(new RptVipRFMAnalysisLatitudeAppService())
        {

        }

        /// <summary>
        /// 重写父类方法，加一个过程调用的标识，以及权限标识
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipRFMAnalysisLatitudeDTO> Query(JObject data)
        {
            // JObject.Add throws if the body already contains IsQueryByProc, so a client cannot
            // send the flag as false.
            data.Add(new JProperty("IsQueryByProc", true));

            return base.Query(data);
        }
        /// <summary>
        /// 重写父类方法，加一个过程调用的标识
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary creation gets the same flag as Query but has no ValueAddedActionFilter.
            data.Add(new JProperty("IsQueryByProc", true));

            return base.CreateReportSum(data);
        }
        /// <summary>
        /// 重写父类方法，加一个过程调用的标识
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipRFMAnalysisLatitudeDTO> QueryPrintData([FromBody] JObject data)
        {
            // Print data also receives the flag, mutating the caller's object.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.QueryPrintData(data);
        }
        /// <summary>
        /// 重写父类方法，加一个过程调用的标识
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export([FromBody] JObject data)
        {
            // Export gets the flag too, again without the attribute.
            data.Add(new JProperty("IsQueryByProc", true));

            return base.Export(data);
        }
    }
}
