/*
 * Binds the inherited report endpoints to RptPriceChangeDiffQueryAppService, using
 * RptPriceChangeDiffQueryDTO as the row type; no members are added.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptPriceChangeDiffQueryController : BaseReportController<RptPriceChangeDiffQueryDTO>
    {
        public RptPriceChangeDiffQueryController() : base(new RptPriceChangeDiffQueryAppService()) { }
    }
}
