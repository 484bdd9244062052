/*
 * Binds the inherited report endpoints to RptBranchItemQueryAppService, using
 * RptBranchItemQueryDTO as the row type; no members are added.
 */
using System.Web;
using System.Web.Http;

using EVMETOR.ESHOP5.Application.Bas;

using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptBranchItemQueryController : BaseReportController<RptBranchItemQueryDTO>
    {
        public RptBranchItemQueryController() : base(new RptBranchItemQueryAppService()) { }
    }
}
