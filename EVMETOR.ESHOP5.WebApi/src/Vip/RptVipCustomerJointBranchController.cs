/*
 * Serves a report through BaseReportController, backed by RptVipCustomerJointBranchAppService.
 * Query is overridden only to add the HttpPost and ValueAddedActionFilter attributes.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    ///会员卡联营款式进销明细报表
    /// </summary>
    public class RptVipCustomerJointBranchController : BaseReportController<RptVipCustomerJointBranchDTO>
    {
        public RptVipCustomerJointBranchController()
            : base(new RptVipCustomerJointBranchAppService())
        {

        }
        [System.Web.Http.HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipCustomerJointBranchDTO> Query(JObject data)
        {
            
            // The request is forwarded unchanged, with no Gvar properties added.
            return base.Query(data);
        }
    }
}
