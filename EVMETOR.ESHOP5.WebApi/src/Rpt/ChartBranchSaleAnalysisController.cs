using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 门店消费分析
    /// </summary>
    public class ChartBranchSaleAnalysisController : BaseChartController<BaseChartWithNotCategoryDecDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartBranchSaleAnalysisController"/> class.
        /// </summary>
        public ChartBranchSaleAnalysisController() : base(new ChartBranchSaleAnalysisAppService())
        {
        }
    }
}
