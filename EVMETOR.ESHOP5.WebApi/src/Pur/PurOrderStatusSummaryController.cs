/*
 * Serves grouped purchase order status summaries by binding the group report controller base,
 * typed to PurOrderStatusSummaryDTO, to a new PurOrderStatusSummaryAppService; every behavior is
 * inherited.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.WebApi.Adm;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class PurOrderStatusSummaryController : BaseGroupReportController<PurOrderStatusSummaryDTO>
    {
        public PurOrderStatusSummaryController() : base(new PurOrderStatusSummaryAppService())
        {
        }
    }
}
