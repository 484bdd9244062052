/*
 * Registers the sales-and-stock analysis report by class. It relies entirely on
 * BaseReportController's inherited actions.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    /// <summary>
    /// Always creates its own RptSalesAndStockAnalysisClassAppService, because no constructor
    /// accepts a service.
    /// </summary>
    public class RptSalesAndStockAnalysisClassController : BaseReportController<RptSalesAndStockAnalysisClassDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSalesAndStockAnalysisClassController"/> class. 
        /// </summary> 
        public RptSalesAndStockAnalysisClassController() : base(new RptSalesAndStockAnalysisClassAppService())
        { }

    }
}
