/*
 * Serves the branch stock query report through the shared report base, which gets a new
 * RptBranchStockQueryNewAppService at construction.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Stm
{
    public class RptBranchStockQueryNewController : BaseReportController<RptBranchStockQueryNewDTO>
    {
        public RptBranchStockQueryNewController() : base(new RptBranchStockQueryNewAppService()) { }

    }
}
