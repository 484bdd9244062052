/*
 * Binds BasePhoneReportController, typed to RptPurOrderItemMDTO, to a new
 * RptPurOrderItemMAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptPurOrderItemMController: BasePhoneReportController<RptPurOrderItemMDTO>
    {
        public RptPurOrderItemMController() : base(new RptPurOrderItemMAppservice())
        {
        }
    }
}
