/*
 * Binds BasePhoneReportController, typed to RptSaleAnalysisForBigClassDTO, to a new
 * RptSaleAnalysisForBigClassAppservice and adds no endpoints of its own.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptSaleAnalysisForBigClassController : BasePhoneReportController<RptSaleAnalysisForBigClassDTO>
    {
        public RptSaleAnalysisForBigClassController() : base(new RptSaleAnalysisForBigClassAppservice())
        {
        }
    }
}
