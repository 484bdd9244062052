/*
 * Exposes the member consumption analysis report through the base report controller. Each of the
 * four overrides (query, summary creation, print data and export) adds IsQueryByProc set to true
 * to the request JObject and then calls the base method. All four therefore take the same
 * procedure-based query path.
 */
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员消费-汇总分析表
    /// </summary>
    public class RptVipConsumeAnalysisController : BaseReportController<RptVipConsumeAnalysisDTO>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RptVipConsumeAnalysisController() : base(new RptVipConsumeAnalysisAppService())
        {
        }

        /// <summary>
        /// 自定义查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipConsumeAnalysisDTO> Query(JObject data)
        {
            //特别增加：按过程查询
            data.Add(new JProperty("IsQueryByProc", true));

            //调用基类查询
            return base.Query(data);
        }

        /// <summary>
        /// Summary creation also sets IsQueryByProc, so it runs through the same procedure-based
        /// path as Query; JObject.Add throws if the request already carries that key.
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            //特别增加：按过程查询
            data.Add(new JProperty("IsQueryByProc", true));

            return base.CreateReportSum(data);
        }

        /// <summary>
        /// 自定义打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipConsumeAnalysisDTO> QueryPrintData(JObject data)
        {
            //特别增加：按过程查询
            data.Add(new JProperty("IsQueryByProc", true));

            //调用基类查询
            return base.QueryPrintData(data);
        }


        /// <summary>
        /// 自定义导出
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            //特别增加：按过程查询
            data.Add(new JProperty("IsQueryByProc", true));

            //调用基类查询
            return base.Export(data);
        }
    }
}
