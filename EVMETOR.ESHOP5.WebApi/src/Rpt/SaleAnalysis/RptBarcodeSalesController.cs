/*
 * Binds RptBarcodeSalesDTO to BaseReportController and gives the base a new
 * RptBarcodeSalesAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt.SaleAnalysis;

namespace EVMETOR.ESHOP5.WebApi.Rpt.SaleAnalysis
{    
    public class RptBarcodeSalesController : BaseReportController<RptBarcodeSalesDTO>
    {
        public RptBarcodeSalesController()
            : base(new RptBarcodeSalesAppService())
        {

        }
    }
}
