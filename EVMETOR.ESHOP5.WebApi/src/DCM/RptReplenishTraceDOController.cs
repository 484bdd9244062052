using EVMETOR.ESHOP5.Application.DCM;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
    /// <summary>
    /// Report tracing replenishment through DO sheets; all behaviour is inherited from the base
    /// report controller.
    /// </summary>
    public class RptReplenishTraceDOController : BaseReportController<RptReplenishTraceDODTO>
    {

        public RptReplenishTraceDOController()
            : base(new RptReplenishTraceDOAppService())
        {
        }

    }
}
