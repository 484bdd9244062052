/*
 * Serves the salesperson sales-plan analysis report through the shared report controller, which
 * does the work with a new RptSaleManPlanAnalysisAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Net.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 经营统计-销售员销售计划分析
    /// </summary>
    public class RptSaleManPlanAnalysisController : BaseReportController<RptSaleManPlanAnalysisDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <remarks>
        /// 报表的表名必须为View_Rpt_开头
        /// </remarks>
        public RptSaleManPlanAnalysisController() : base(new RptSaleManPlanAnalysisAppService())
        {
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptSaleManPlanAnalysisDTO> Query(JObject data)
        {
            // The override adds no logic of its own and only gives the inherited query a place to
            // carry the ValueAddedActionFilter keyed vafunc_19; operations not overridden here run
            // without that filter.
            return base.Query(data);
        }
    }
}
