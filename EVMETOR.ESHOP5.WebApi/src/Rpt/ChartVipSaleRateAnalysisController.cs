using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 老会员销售识别数量分析
    /// </summary>
    public class ChartVipSaleRateAnalysisController : BaseChartController<BaseChartWithNotCategoryIntDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartVipSaleRateAnalysisController"/> class.
        /// </summary>
        public ChartVipSaleRateAnalysisController() : base(new ChartVipSaleRateAnalysisAppService())
        {
        }
    }
}
