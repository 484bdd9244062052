/*
 * Exposes the VIP per-branch consumption share report through the shared report controller, which
 * gets this report's app service from the constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    ///<summary>
    ///VIP分店消费占比控制器
    ///</summary>	
    public class RptVipSaleProportionForBranchController : BaseReportController<RptVipSaleProportionForBranchDTO>
    {
        public RptVipSaleProportionForBranchController() : base(new RptVipSaleProportionForBranchAppService()) { }
        /// <summary>
        /// 重写Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSaleProportionForBranchDTO> Query(JObject data)
        {

            // The request goes to the base unchanged; this override only adds the value-added
            // filter to Query.
            return base.Query(data);

        }
    }
}
