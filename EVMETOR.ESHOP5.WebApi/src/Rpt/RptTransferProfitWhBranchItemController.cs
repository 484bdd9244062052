/*
 * Binds RptTransferProfitBranchItemDTO, whose name lacks the Wh part, to BaseReportController
 * through a new RptTransferProfitWhBranchItemAppService.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptTransferProfitWhBranchItemController : BaseReportController<RptTransferProfitBranchItemDTO>
    {
        public RptTransferProfitWhBranchItemController():
            base(new RptTransferProfitWhBranchItemAppService())
        { }
    }
}
