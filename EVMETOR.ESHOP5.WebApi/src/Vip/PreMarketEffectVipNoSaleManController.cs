/*
 * Serves the marketing effect report for unassigned sales staff. Before each of the four actions
 * is delegated to BaseReportController, only IsVipOnly from GlobalContext.Gvar is added to the
 * incoming criteria. Unlike the neighbouring marketing effect reports, no sale_flag or sale_id is
 * added.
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
    /// 营销效果统计按营销员统计报表未归属营业员
    /// </summary>
    public class PreMarketEffectVipNoSaleManController : BaseReportController<PreMarketEffectVipNoSaleManDTO>
    {
        public PreMarketEffectVipNoSaleManController() : base(new PreMarketEffectVipNoSaleManAppService()) { }

        /// <summary>
        /// Only Query goes through the value-added filter; the print, export and sum actions have
        /// no such attribute.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<PreMarketEffectVipNoSaleManDTO> Query([FromBody] JObject data)
        {
            // JObject.Add rejects duplicate names, so a body that already contains IsVipOnly makes
            // this call throw.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<PreMarketEffectVipNoSaleManDTO> QueryPrintData([FromBody] JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.CreateReportSum(data);
        }
    }
}
