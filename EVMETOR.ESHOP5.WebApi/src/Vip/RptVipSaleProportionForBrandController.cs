/*
 * Exposes the VIP per-brand consumption share report through the shared report controller, which
 * gets this report's app service from the constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    ///<summary>
    ///VIP厂牌消费占比控制器
    ///</summary>	
    public class RptVipSaleProportionForBrandController : BaseReportController<RptVipSaleProportionForBrandDTO>
    {
        public RptVipSaleProportionForBrandController() : base(new RptVipSaleProportionForBrandAppService()) { }
        /// <summary>
        /// 重写Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSaleProportionForBrandDTO> Query(JObject data)
        {

            // The base receives the request exactly as sent; this override exists only to put the
            // value-added filter on Query.
            return base.Query(data);
        }
    }
}
