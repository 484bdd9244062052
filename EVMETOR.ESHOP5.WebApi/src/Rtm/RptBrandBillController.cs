/*
 * Binds RptBrandBillDTO to BaseReportController through a new RptBrandBillAppService. The
 * constructor is the only declared member.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    public class RptBrandBillController : BaseReportController<RptBrandBillDTO>
    {
        public RptBrandBillController()
            : base(new RptBrandBillAppService()) 
        {
        }
    }
}
