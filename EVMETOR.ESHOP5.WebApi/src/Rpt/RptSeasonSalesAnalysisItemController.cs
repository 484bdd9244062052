using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 销售与库存统计分析季节报表
    /// </summary>
    public class RptSeasonSalesAnalysisItemController : BaseGroupReportController<RptSeasonSalesAnalysisItemDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSeasonSalesAnalysisItemController"/> class. 
        /// </summary> 
        public RptSeasonSalesAnalysisItemController() : base(new RptSeasonSalesAnalysisItemAppService())
        { }
    }
}
