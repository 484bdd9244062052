/*
 * Connects the customer collection detail report to BaseReportController through a new app
 * service; every endpoint is inherited as is.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 客户往来查询-客户回款往来
    /// </summary>
    public class RptCustomerFundsQueryAlreadyCollectionDetailController : BaseReportController<RptCustomerFundsQueryAlreadyCollectionDetailDTO>
    {
        public RptCustomerFundsQueryAlreadyCollectionDetailController() : base(new RptCustomerFundsQueryAlreadyCollectionDetailAppService())
        {
        }
    }
}
