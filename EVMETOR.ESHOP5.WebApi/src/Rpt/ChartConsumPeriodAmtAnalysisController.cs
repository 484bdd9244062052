using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 消费周期与消费额分析
    /// </summary>
    public class ChartConsumPeriodAmtAnalysisController : BaseChartController<BaseChartWithCategoryDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartConsumPeriodAmtAnalysisController"/> class.
        /// </summary>
        public ChartConsumPeriodAmtAnalysisController() : base(new ChartConsumPeriodAmtAnalysisAppService())
        {
        }
    }
}
