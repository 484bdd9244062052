/*
 * Exposes the RptVipPlusSaleBrand report through BaseReportController, backed by a
 * RptVipPlusSaleBrandAppService created in the constructor. Each of the four overrides appends
 * IsVipOnly, sale_flag and sale_id, read from Gvar in the statically imported GlobalContext, to
 * the request object. It then calls the base implementation, so grid, print, export and summary
 * requests all carry the same three values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusSaleBrandController : BaseReportController<RptVipPlusSaleBrandDTO>
    {
        public RptVipPlusSaleBrandController()
            : base(new RptVipPlusSaleBrandAppService())
        {

        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusSaleBrandDTO> Query(JObject data)
        {
            // Adds to the caller's object in place. JObject.Add throws on a key already present,
            // so a body sending any of these three keys fails before base.Query runs.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.Query(data);
        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipPlusSaleBrandDTO> QueryPrintData(JObject data)
        {
            // Print data gets the same three keys as Query.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.QueryPrintData(data);
        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            // Export receives the same keys, so its input matches Query's.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.Export(data);
        }
        
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            // Summary creation also receives the three keys; the body must be non-null because it
            // is mutated directly.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.CreateReportSum(data);
        }

    }
}
