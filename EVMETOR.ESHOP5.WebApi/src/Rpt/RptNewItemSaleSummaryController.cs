/*
 * Connects RptNewItemSaleSummaryDTO to BaseReportController using a new
 * RptNewItemSaleSummaryAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptNewItemSaleSummaryController : BaseReportController<RptNewItemSaleSummaryDTO>
    {
        public RptNewItemSaleSummaryController()
            : base(new RptNewItemSaleSummaryAppService())
        {

        }
    }
}
