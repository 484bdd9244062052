/*
 * Exposes the RptVipCertBagSaleAppService report through the inherited BaseReportController
 * actions, with no overrides.
 */
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    using EVMETOR.ESHOP5.Application.Vip;


    public class RptVipCertBagSaleController : BaseReportController<RptVipCertBagSaleDTO>
    {
        public RptVipCertBagSaleController()
            : base(new RptVipCertBagSaleAppService())
        {
        }
    }
}
