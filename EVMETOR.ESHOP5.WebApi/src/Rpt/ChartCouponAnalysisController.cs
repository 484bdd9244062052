using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 抵值券使用金额情况分析
    /// </summary>
    public class ChartCouponAnalysisController : BaseChartController<BaseChartWithCategoryDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartCouponAnalysisController"/> class.
        /// </summary>
        public ChartCouponAnalysisController() : base(new ChartCouponAnalysisAppService())
        {
        }
    }
}
