/*
 * Binds the inherited report endpoints to RptPriceChangeQueryAppService, using
 * RptPriceChangeQueryDTO as the row type; no members are added.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptPriceChangeQueryController : BaseReportController<RptPriceChangeQueryDTO>
    {
        public RptPriceChangeQueryController() : base(new RptPriceChangeQueryAppService()) { }
    }
}
