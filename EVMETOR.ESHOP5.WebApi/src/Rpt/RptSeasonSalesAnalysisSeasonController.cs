using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 6.4.2销售与库存统计分析报表按季节汇总
    /// </summary>
    public class RptSeasonSalesAnalysisSeasonController : BaseReportController<RptSeasonSalesAnalysisItemDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSeasonSalesAnalysisSeasonController"/> class. 
        /// </summary> 
        public RptSeasonSalesAnalysisSeasonController() : base(new RptSeasonSalesAnalysisSeasonAppService())
        { }
    }
}
