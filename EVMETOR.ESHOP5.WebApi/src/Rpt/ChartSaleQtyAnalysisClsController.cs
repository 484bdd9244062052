using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 品类销售数量分析控制器
    /// </summary>
    public class ChartSaleQtyAnalysisClsController : BaseChartController<BaseChartWithNotCategoryDecDTO>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSaleQtyAnalysisClsController"/> class.
        /// </summary>
        public ChartSaleQtyAnalysisClsController() : base(new ChartSaleQtyAnalysisClsAppService())
        {
        }
    }
}
