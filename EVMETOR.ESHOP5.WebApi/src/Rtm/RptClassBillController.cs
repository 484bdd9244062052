/*
 * Binds RptClassBillDTO to BaseReportController through a new RptClassBillAppService, and declares
 * no other members.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptClassBillController : BaseReportController<RptClassBillDTO>
    {
        public RptClassBillController():base(new RptClassBillAppService())
        { }
    }
}
