/*
 * Exposes RptVipCertBagSendAppService through the inherited report actions, typing rows as
 * RptVipCertBagSaleDTO, the sale report's row type.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using EVMETOR.ESHOP5.Application.Vip;

    public class RptVipCertBagSendController : BaseReportController<RptVipCertBagSaleDTO>
    {
        public RptVipCertBagSendController()
            : base(new RptVipCertBagSendAppService())
        {
        }
    }
}
