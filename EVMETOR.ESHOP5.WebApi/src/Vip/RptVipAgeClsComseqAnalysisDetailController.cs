/*
 * Serves an analysis-detail report through BaseReportController, backed by
 * RptVipAgeClsComseqAnalysisDetailAppService. Each overridden action adds an IsQueryByProc flag
 * set to true to the request body and then runs the base action. As a result, query, print, export
 * and summary generation all carry the same flag.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application;
    using EVMETOR.ESHOP5.Application.Vip;

    public class RptVipAgeClsComseqAnalysisDetailController : BaseReportController<RptVipAgeClsComseqAnalysisDetailDTO>
    {
        public RptVipAgeClsComseqAnalysisDetailController()
            : base(new RptVipAgeClsComseqAnalysisDetailAppService())
        {
        }

        #region 方法重写

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipAgeClsComseqAnalysisDetailDTO> Query(JObject data)
        {
            // The flag is added, not set. A request body that already has IsQueryByProc makes
            // JObject.Add throw, and a null body cannot be extended.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipAgeClsComseqAnalysisDetailDTO> QueryPrintData(JObject data)
        { 
            // Adds the same flag as Query, so print data takes the same query path.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            // Export carries the flag too, so exported rows match the grid.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.Export(data);
        }

        /// <summary>
        /// 生成报表汇总
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary generation also receives IsQueryByProc set to true.
            data.Add(new JProperty("IsQueryByProc", true));
            return base.CreateReportSum(data);
        }

        #endregion
    }
}
