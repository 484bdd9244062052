/*
 * Binds the inherited report endpoints to RptItemNoSupcustAppService, with RptItemNoSupcustDTO as
 * the row type; the controller adds no members of its own.
 */
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// 供应商经营
    /// </summary>
    public class RptItemNoSupcustController : BaseReportController<RptItemNoSupcustDTO>
    {
        public RptItemNoSupcustController() : base(new RptItemNoSupcustAppService()) { }
    }
}
