/*
 * Registers the sales-and-stock analysis report keyed by barcode. All of its actions are inherited
 * from BaseReportController over RptSalesAndStockAnalysisBarcodeDTO.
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
    /// The parameterless constructor is the only one, so the service is always a new
    /// RptSalesAndStockAnalysisBarcodeAppService.
    /// </summary>
    public class RptSalesAndStockAnalysisBarcodeController : BaseReportController<RptSalesAndStockAnalysisBarcodeDTO>
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="RptSalesAndStockAnalysisBarcodeController"/> class. 
        /// </summary> 
        public RptSalesAndStockAnalysisBarcodeController() : base(new RptSalesAndStockAnalysisBarcodeAppService())
        { }

    }
}
