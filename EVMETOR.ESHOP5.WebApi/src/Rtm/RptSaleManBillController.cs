/*
 * Binds RptSaleManBillDTO to BaseReportController, handing the base a new RptSaleManBillAppService
 * at construction.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleManBillController : BaseReportController<RptSaleManBillDTO>
    {
        public RptSaleManBillController()
            : base(new RptSaleManBillAppService())
        {
        }
    }
}
