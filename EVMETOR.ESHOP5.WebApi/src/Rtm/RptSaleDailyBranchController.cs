/*
 * Binds RptSaleDailyBranchDTO to BaseReportController and passes the base a new
 * RptSaleDailyBranchAppService when constructed.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.WebApi;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSaleDailyBranchController : BaseReportController<RptSaleDailyBranchDTO>
    {
        public RptSaleDailyBranchController()
            : base(new RptSaleDailyBranchAppService())
        {
        }
    }
}
