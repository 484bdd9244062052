/*
 * Serves a report through BaseReportController, backed by RptVipSalemanSaleAnalysisAppService.
 * Each overridden action adds IsQueryByProc set to true to the request body and then runs the base
 * action.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;

    /// <summary>
    /// 导购销售综合分析
    /// </summary>
    public class RptVipSalemanSaleAnalysisController : BaseReportController<RptVipSalemanSaleAnalysisDTO>
    {
        public RptVipSalemanSaleAnalysisController()
            : base(new RptVipSalemanSaleAnalysisAppService())
        {
        }

        #region 方法重写

        /// <summary>
        /// Only Query carries the ValueAddedActionFilter.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSalemanSaleAnalysisDTO> Query(JObject data)
        {
            // A body that already holds IsQueryByProc makes JObject.Add throw, and a null body
            // cannot be extended.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipSalemanSaleAnalysisDTO> QueryPrintData(JObject data)
        {

            // Print data gets the same flag as Query.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            // Export carries the flag as well.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Export(data);
        }
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary generation is flagged the same way.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.CreateReportSum(data);
        }
        #endregion
    }
}
