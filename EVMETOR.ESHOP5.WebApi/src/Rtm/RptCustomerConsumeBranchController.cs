/*
 * Binds RptCustomerConsumeBranchDTO to BaseReportController; the base receives a new
 * RptCustomerConsumeBranchAppService each time this controller is constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptCustomerConsumeBranchController : BaseReportController<RptCustomerConsumeBranchDTO>
    {
        public RptCustomerConsumeBranchController()
            : base(new RptCustomerConsumeBranchAppService())
        {
        }
    }
}
