using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;
using System.Data.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// 销售与库存统计分析项目报表
    /// </summary>
    public class RptSalesAndStockAnalysisGoodsController : BaseReportController<RptSalesAndStockAnalysisGoodsDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSalesAndStockAnalysisGoodsController"/> class. 
        /// </summary> 
        public RptSalesAndStockAnalysisGoodsController() : base(new RptSalesAndStockAnalysisGoodsAppService())
        { }
    }
}
