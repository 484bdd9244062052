/*
 * Hands a new RptDeliveryStaffSummaryClassAppService to BaseReportController for
 * RptDeliveryStaffSummaryClassDTO. Every other member is inherited from the base.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptDeliveryStaffSummaryClassController : BaseReportController<RptDeliveryStaffSummaryClassDTO>
    {
        public RptDeliveryStaffSummaryClassController()
            : base(new RptDeliveryStaffSummaryClassAppService())
        {

        }
    }
}
