/*
 * Exposes the RptVipPlusSaleVipDetail report through BaseReportController, backed by a
 * RptVipPlusSaleVipDetailAppService made in the constructor. Each of the four overrides appends
 * IsVipOnly, sale_flag and sale_id, read from Gvar, to the request object before calling the base
 * method. Grid, print, export and summary calls therefore all see the same three values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusSaleVipDetailController : BaseReportController<RptVipPlusSaleVipDetailDTO>
    {
        public RptVipPlusSaleVipDetailController()
            : base(new RptVipPlusSaleVipDetailAppService())
        {

        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusSaleVipDetailDTO> Query(JObject data)
        {
            // Mutates the caller's object. JObject.Add throws when a key of the same name already
            // exists, so a body sending IsVipOnly, sale_flag or sale_id fails instead of supplying
            // its own value.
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
        public override QueryListResponseDTO<RptVipPlusSaleVipDetailDTO> QueryPrintData(JObject data)
        {
            // Print data receives the same three keys as Query.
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
            // Export receives them as well, matching Query's input.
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
            // Summary creation gets the keys too; the body is assumed non-null.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.CreateReportSum(data);
        }
    }
}
