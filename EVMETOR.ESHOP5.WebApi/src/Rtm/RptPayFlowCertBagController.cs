/*
 * Pairs BaseReportController with RptPayFlowCertBagAppService and RptPayFlowCertBagDTO; the class
 * adds no members, so all of its behaviour is inherited.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptPayFlowCertBagController
        :BaseReportController<RptPayFlowCertBagDTO>
    {
        public RptPayFlowCertBagController()
            :base(new RptPayFlowCertBagAppService())
        {
        }
    }
}
