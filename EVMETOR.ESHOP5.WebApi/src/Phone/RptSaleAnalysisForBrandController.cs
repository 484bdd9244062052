/*
 * Binds BasePhoneReportController, typed to RptSaleAnalysisForBrandDTO, to a new
 * RptSaleAnalysisForBrandAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSaleAnalysisForBrandController : BasePhoneReportController<RptSaleAnalysisForBrandDTO>
    {
        public RptSaleAnalysisForBrandController() : base(new RptSaleAnalysisForBrandAppservice())
        {
        }
    }
}
