/*
 * Pairs BaseGroupReportController with RptSaleAnalysisBarcodeDTO. The parameterless constructor
 * builds its own RptSaleAnalysisBarcodeAppService, while the second one lets a caller pass in an
 * existing service instance.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleAnalysisBarcodeController
        :BaseGroupReportController<RptSaleAnalysisBarcodeDTO>
    {
        public RptSaleAnalysisBarcodeController()
            :base(new RptSaleAnalysisBarcodeAppService())
        {
        }

        public RptSaleAnalysisBarcodeController(RptSaleAnalysisBarcodeAppService appService)
            : base(appService)
        {
        }
    }
}
