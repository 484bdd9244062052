/*
 * Reuses RptClassBillDTO, the same DTO as the class bill controller, and pairs it with a new
 * RptClassDayBillAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rpt;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptClassDayBillController : BaseReportController<RptClassBillDTO>
    {
        public RptClassDayBillController():base(new RptClassDayBillAppService())
        { }
    }
}
