/*
 * Reuses RptBrandBillDTO, the same DTO as the brand bill controller, and pairs it with a new
 * RptBrandDayBillAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptBrandDayBillController : BaseReportController<RptBrandBillDTO>
    {
        public RptBrandDayBillController()
            : base(new RptBrandDayBillAppService()) 
        {
        }
    }
}
