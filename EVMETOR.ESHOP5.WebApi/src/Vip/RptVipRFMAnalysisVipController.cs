/*
 * Serves the VIP RFM report through the shared report controller and changes only the request.
 * Each of the four overridden actions adds IsQueryByProc = true to the incoming JObject and then
 * calls the matching base method. This way query, print, export and summary all send the base the
 * same procedure-query flag. JObject.Add throws when the key already exists, so a request body
 * that already holds IsQueryByProc fails and is not overwritten.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using System.Web.Http;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    ///<summary>
    ///VIP RFM分析Controller
    ///</summary>	
    public class RptVipRFMAnalysisVipController : BaseReportController<RptVipRFMAnalysisVipDTO>
    {
        /// <summary>
        /// Builds this report's own app service instance and gives it to the base, which runs every
        /// action.
        /// </summary>
        public RptVipRFMAnalysisVipController() : base(new RptVipRFMAnalysisVipAppService()) { }
        /// <summary>
        /// 重写Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipRFMAnalysisVipDTO> Query(JObject data)
        {
            //调用库查询
            data.Add("IsQueryByProc", true);
            return base.Query(data);
        }
        /// <summary>
        /// 导出数据（含明细）
        /// </summary>
        /// <param name="data">平台参数</param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipRFMAnalysisVipDTO> QueryPrintData([FromBody]JObject data)
        {
            //调用库查询
            data.Add("IsQueryByProc", true);
            return base.QueryPrintData(data);
        }
        /// <summary>
        /// 重写汇总ExportQuery方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export([FromBody]JObject data)
        {
            //调用库查询
            data.Add("IsQueryByProc", true);
            return base.Export(data);
        }
        /// <summary>
        /// 汇总数据（含汇总上传文件）
        /// </summary>
        /// <param name="data">查询条件</param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            //调用库查询
            data.Add("IsQueryByProc", true);
            return base.CreateReportSum(data);
        }

    }
}
