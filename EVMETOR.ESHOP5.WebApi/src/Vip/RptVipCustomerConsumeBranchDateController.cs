/*
 * Serves a report through BaseReportController, backed by
 * RptVipCustomerConsumeBranchDateAppService. Its Query override adds only the HttpPost and
 * ValueAddedActionFilter attributes and forwards the request unchanged.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 会员卡消费款式进销日明细报表
    /// </summary>
    public class RptVipCustomerConsumeBranchDateController : BaseReportController<RptVipCustomerConsumeBranchDateDTO>
    {
        public RptVipCustomerConsumeBranchDateController()
            : base(new RptVipCustomerConsumeBranchDateAppService())
        {

        }
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipCustomerConsumeBranchDateDTO> Query(JObject data)
        {
            
            // The request reaches the base as sent, with no added properties.
            return base.Query(data);
        }
    }
}
