/*
 * Pairs BaseReportController with RptSupcustPayWayAppService and RptSupcustPayWayDTO; the class
 * adds no members, so every action comes from the base.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptSupcustPayWayController:
        BaseReportController<RptSupcustPayWayDTO>
    {
        public RptSupcustPayWayController()
            :base(new RptSupcustPayWayAppService())
        {
        }
    }
}
