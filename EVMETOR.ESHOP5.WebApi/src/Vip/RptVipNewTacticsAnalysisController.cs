/*
 * Report controller for the new tactics analysis. It adds IsQueryByProc = true to the request of
 * each of its four actions (query, print, export and sum), then delegates to the base handler,
 * which was given this controller's own app service. Only Query is gated by ValueAddedActionFilter
 * with key vafunc_19, so print, export and sum are not filtered by it in this class.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using System.Web.Http;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 新策略活动查询控制器
    /// </summary>
    public class RptVipNewTacticsAnalysisController : BaseReportController<RptVipNewTacticsAnalysisDTO>
    {
        public RptVipNewTacticsAnalysisController()
            : base(new RptVipNewTacticsAnalysisAppService())
        {

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipNewTacticsAnalysisDTO> Query(JObject data)
        {
            // The flag is added to the caller's JObject itself. A request that already holds
            // IsQueryByProc makes JObject.Add throw ArgumentException before the base is called.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipNewTacticsAnalysisDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsQueryByProc", true));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Export(data);
        }
        /// <summary>
        /// 创建报表求和
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsQueryByProc", true));
            return base.CreateReportSum(data);
        }
    }
}
