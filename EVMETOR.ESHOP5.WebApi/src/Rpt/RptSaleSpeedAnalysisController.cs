using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 6.3.5商品售罄速度分析
    /// </summary>
    public class RptSaleSpeedAnalysisController : BaseReportController<RptSaleSpeedAnalysisDTO>
    {
        /// <summary> 
        /// 初始化<see cref="RptSaleSpeedAnalysisController"/> class. 
        /// </summary> 
        public RptSaleSpeedAnalysisController() : base(new RptSaleSpeedAnalysisAppService())
        { }
    }
}
