/*
 * Binds BasePhoneReportController, typed to RptBranchVipSaleOrdersDTO, to a new
 * RptBranchVipSaleOrdersAppservice and adds no endpoints.
 */
using EVMETOR.ESHOP5.Application.Phone;

namespace EVMETOR.ESHOP5.WebApi.Phone
{
    public class RptBranchVipSaleOrdersController: BasePhoneReportController<RptBranchVipSaleOrdersDTO>
    {
        public RptBranchVipSaleOrdersController() : base(new RptBranchVipSaleOrdersAppservice())
        {
        }
    }
}
