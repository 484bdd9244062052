/*
 * Binds BasePhoneReportController, typed to RptBranchItemPriceDTO, to a new
 * RptBranchItemPriceAppService and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptBranchItemPriceController : BasePhoneReportController<RptBranchItemPriceDTO>
    {
        public RptBranchItemPriceController() : base(new RptBranchItemPriceAppService())
        {
        }
    }
}
