/*
 * Serves purchase order status reports over Web API by pairing the shared report controller base
 * with a new PurOrderStatusAppService per controller instance.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.WebApi.Adm;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class PurOrderStatusController : BaseReportController<PurOrderStatusDTO>
    {
        public PurOrderStatusController() : base(new PurOrderStatusAppService())
        {
        }
    }
}
