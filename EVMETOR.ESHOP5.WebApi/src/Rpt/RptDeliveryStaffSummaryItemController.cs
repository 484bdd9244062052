/*
 * Hands a new RptDeliveryStaffSummaryItemAppService to BaseReportController for
 * RptDeliveryStaffSummaryItemDTO. Every other member is inherited from the base.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDeliveryStaffSummaryItemController : BaseReportController<RptDeliveryStaffSummaryItemDTO>
    {
        public RptDeliveryStaffSummaryItemController()
            : base(new RptDeliveryStaffSummaryItemAppService())
        {

        }
    }
}
