/*
 * Exposes the VIP per-category consumption share report through the shared report controller,
 * which gets this report's app service from the constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
namespace EVMETOR.ESHOP5.WebApi.Vip
{
    ///<summary>
    ///VIP分类消费占比Controller
    ///</summary>	
    public class RptVipSaleProportionForClsController : BaseReportController<RptVipSaleProportionForClsDTO>
    {
        public RptVipSaleProportionForClsController() : base(new RptVipSaleProportionForClsAppService()) { }
        /// <summary>
        /// 重写Query方法
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptVipSaleProportionForClsDTO> Query(JObject data)
        {

            // The request is passed on untouched; this override only attaches the value-added
            // filter to Query.
            return base.Query(data);

        }
    }
}
