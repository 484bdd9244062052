/*
 * Exposes the VIP branch, brand and category ranking report through the shared report controller,
 * which gets this report's app service from the constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    ///<summary>
    ///VIP分店、厂牌、分类统计排行Controller
    ///</summary>	
    public class RptVipSaleProportionRankingController : BaseReportController<RptVipSaleProportionRankingDTO>
    {
        public RptVipSaleProportionRankingController() : base(new RptVipSaleProportionRankingAppService()) { }
        /// <summary>
        /// 重写Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSaleProportionRankingDTO> Query(JObject data)
        {
            // The request is not altered; this override only adds the value-added filter to Query.
            return base.Query(data);
        }
    }
}
