/*
 * Binds RptTransferProfitBranchDTO, whose name lacks the Wh part, to BaseReportController through
 * a new RptTransferProfitWhBranchAppService.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Rpt;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{    
    public class RptTransferProfitWhBranchController : BaseReportController<RptTransferProfitBranchDTO>
    {
        public RptTransferProfitWhBranchController():
            base(new RptTransferProfitWhBranchAppService())
        { }
    }
}
