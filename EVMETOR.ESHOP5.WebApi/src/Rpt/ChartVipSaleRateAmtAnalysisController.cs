using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 老会员销售识别数量-金额销售分析
    /// </summary>
    public class ChartVipSaleRateAmtAnalysisController : BaseChartController<BaseChartWithNotCategoryDecDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartVipSaleRateAmtAnalysisController"/> class.
        /// </summary>
        public ChartVipSaleRateAmtAnalysisController() : base(new ChartVipSaleRateAmtAnalysisAppService())
        {
        }
    }
}
