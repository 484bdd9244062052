using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 按色码汇总统计表
    /// </summary>
    public class RptSKUAnalysisSummaryBarcodeController : BaseReportController<RptSKUAnalysisSummaryDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSKUAnalysisSummaryBarcodeController"/> class. 
        /// </summary> 
        public RptSKUAnalysisSummaryBarcodeController() : base(new RptSKUAnalysisSummaryAppService())
        { }
    }
}
