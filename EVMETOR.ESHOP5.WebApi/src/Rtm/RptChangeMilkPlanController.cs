/*
 * Ties RptChangeMilkPlanDTO to BaseReportController with a new RptChangeMilkPlanAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{    
    public class RptChangeMilkPlanController : BaseReportController<RptChangeMilkPlanDTO>
    {
        public RptChangeMilkPlanController()
            : base(new RptChangeMilkPlanAppService())
        {

        }
    }
}
