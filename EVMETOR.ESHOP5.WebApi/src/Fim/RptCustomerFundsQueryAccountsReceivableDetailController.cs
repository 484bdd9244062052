/*
 * Binds the customer receivable detail DTO to a new app service created for each controller
 * instance. All request handling is inherited from BaseReportController unchanged.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-应收账款往来
    /// </summary>
    public class RptCustomerFundsQueryAccountsReceivableDetailController : BaseReportController<RptCustomerFundsQueryAccountsReceivableDetailDTO>
    {
        public RptCustomerFundsQueryAccountsReceivableDetailController() : base(new RptCustomerFundsQueryAccountsReceivableDetailAppService())
        {
        }
		
    }
}
