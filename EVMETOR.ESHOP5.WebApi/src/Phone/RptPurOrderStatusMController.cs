/*
 * Binds BasePhoneReportController, typed to RptPurOrderStatusMDTO, to a new
 * RptPurOrderStatusMAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptPurOrderStatusMController: BasePhoneReportController<RptPurOrderStatusMDTO>
    {
        public RptPurOrderStatusMController() : base(new RptPurOrderStatusMAppservice())
        {
        }
    }
}
