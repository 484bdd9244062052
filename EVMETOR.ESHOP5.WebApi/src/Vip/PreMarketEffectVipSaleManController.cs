/*
 * Serves the per-salesperson marketing effect report. Before delegating, each action adds
 * IsVipOnly, sale_flag and sale_id, taken from GlobalContext.Gvar at call time, to the client's
 * JSON criteria. Query, print, export and sum all add the same three keys, so their results are
 * filtered alike.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http;
using System.Web.Http.Description;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 营销效果统计按营销员统计报表
    /// </summary>
    public class PreMarketEffectVipSaleManController : BaseGroupReportController<PreMarketEffectVipSaleManDTO>
    {
        /// <summary>
        /// The class derives from BaseGroupReportController rather than BaseReportController, so
        /// the base calls below go to that class's implementations.
        /// </summary>
        public PreMarketEffectVipSaleManController() : base(new PreMarketEffectVipSaleManAppService()) { }

        /// <summary>
        /// Only Query carries the value-added filter attribute; the other three overrides do not.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<PreMarketEffectVipSaleManDTO> Query([FromBody] JObject data)
        {
            // A body that already holds any of these three names makes JObject.Add throw, so
            // clients cannot supply their own values.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<PreMarketEffectVipSaleManDTO> QueryPrintData([FromBody] JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));

            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));

            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
