/*
 * Exposes the branch profit report through endpoints inherited from BaseReportController, backed
 * by a new RptBranchProfitAppService.
 */
using System.Linq.Expressions;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.DCM;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.DCM
{
   public class RptBranchProfitController : BaseReportController<RptBranchProfitDTO>
    {
       public RptBranchProfitController() : base(new RptBranchProfitAppService())
       {
       }
    }
}
