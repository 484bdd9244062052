/*
 * Binds the customer pre-payment detail DTO to a new app service; every request is handled by the
 * inherited BaseReportController members.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-预收往来查询
    /// </summary>
    public class RptCustomerFundsQueryPrePaymentDetailController : BaseReportController<RptCustomerFundsQueryPrePaymentDetailDTO>
    {

        public RptCustomerFundsQueryPrePaymentDetailController() : base(new RptCustomerFundsQueryPrePaymentDetailAppService())
        {
        }
    }
}
