using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 销售数量分析
    /// </summary>
    public class ChartSaleQtyAnalysisController : BaseChartController<BaseChartWithNotCategoryDecDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSaleQtyAnalysisController"/> class.
        /// </summary>
        public ChartSaleQtyAnalysisController() : base(new ChartSaleQtyAnalysisAppService())
        {
        }
    }
}
