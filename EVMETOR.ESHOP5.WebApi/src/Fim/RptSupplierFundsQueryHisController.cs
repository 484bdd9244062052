/*
 * Binds the supplier transaction history DTO to a new app service; unlike the other supplier
 * reports here, it adds no IsSupVisible flag.
 */
using EVMETOR.ESHOP5.Application.Fim;

namespace EVMETOR.ESHOP5.WebApi.Fim
{
    /// <summary>
    /// 供应商交易历史账查询 Controller
    /// </summary>
    public class RptSupplierFundsQueryHisController : BaseReportController<RptSupplierFundsQueryHisDTO>
    {
        public RptSupplierFundsQueryHisController() : base(new RptSupplierFundsQueryHisAppService())
        {
        }
    }
}
