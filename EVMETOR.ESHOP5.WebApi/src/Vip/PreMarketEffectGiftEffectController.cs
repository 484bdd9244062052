/*
 * Scopes the gift marketing effect report to the current context by adding IsVipOnly, sale_flag
 * and sale_id, read from GlobalContext.Gvar, to the JSON criteria of each action. It then passes
 * the enlarged object to the matching BaseReportController method, which works with the
 * application service given in the constructor. Query, print, export and sum requests all receive
 * the same three keys, so they see one scope. Only Query carries the value-added action filter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http;
using System.Web.Http.Description;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 赠品营销效果统计表
    /// </summary>
    public class PreMarketEffectGiftEffectController : BaseReportController<PreMarketEffectGiftEffectDTO>
    {
        /// <summary>
        /// The application service created here goes to the base class; none of the overrides below
        /// call it directly.
        /// </summary>
        public PreMarketEffectGiftEffectController() : base(new PreMarketEffectGiftEffectAppService()) { }


        /// <summary>
        /// Of the four actions, only Query passes through this filter.
        /// </summary>
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<PreMarketEffectGiftEffectDTO> Query([FromBody] JObject data)
        {
            // JObject.Add throws when a property of the same name already exists, so a body that
            // already carries IsVipOnly, sale_flag or sale_id fails here instead of replacing the
            // server's values.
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
        public override QueryListResponseDTO<PreMarketEffectGiftEffectDTO> QueryPrintData([FromBody] JObject data)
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
