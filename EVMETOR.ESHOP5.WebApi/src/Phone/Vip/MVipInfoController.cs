/*
 * Phone-client member-info report endpoint whose behavior comes entirely from the generic base
 * controller and MVipInfoAppService.
 */
using EVMETOR.ESHOP5.Application.Phone.Vip;

namespace EVMETOR.ESHOP5.WebApi.Phone.Vip
{
    public class MVipInfoController : BasePhoneReportController<MVipInfoDTO>
    {
        public MVipInfoController()
            : base(new MVipInfoAppService())
        {
        }
    }
}
