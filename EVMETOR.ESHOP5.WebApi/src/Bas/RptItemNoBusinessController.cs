/*
 * Binds the inherited report endpoints to RptItemNoBusinessAppService, using RptItemNoBusinessDTO
 * as the row type; no members are added.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    public class RptItemNoBusinessController : BaseReportController<RptItemNoBusinessDTO>
    {
        public RptItemNoBusinessController() : base(new RptItemNoBusinessAppService()) { }
    }
}
