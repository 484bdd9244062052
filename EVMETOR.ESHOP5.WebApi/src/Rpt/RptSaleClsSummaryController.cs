/*
 * Connects RptSaleClsSummaryDTO to BaseReportController using a new RptSaleClsSummaryAppService.
 */
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptSaleClsSummaryController : BaseReportController<RptSaleClsSummaryDTO>
    {
        public RptSaleClsSummaryController()
            : base(new RptSaleClsSummaryAppService())
        {

        }
    }
}
