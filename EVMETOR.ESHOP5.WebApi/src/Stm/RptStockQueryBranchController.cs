/*
 * Serves the RptStockQueryBranchDTO report through the base report controller, backed by a new
 * RptStockQueryBranchAppService.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Stm;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptStockQueryBranchController : BaseReportController<RptStockQueryBranchDTO>
    {
        public RptStockQueryBranchController()
            : base(new RptStockQueryBranchAppService())
        {

        }
    }
}
