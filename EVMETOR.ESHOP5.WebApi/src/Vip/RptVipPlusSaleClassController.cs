/*
 * Exposes the RptVipPlusSaleClass report through BaseReportController, backed by a
 * RptVipPlusSaleClassAppService created in the constructor. Each of the four overrides appends
 * IsVipOnly, sale_flag and sale_id from Gvar to the incoming JObject, then defers to the base
 * method. Grid, print, export and summary requests therefore share the same three values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusSaleClassController : BaseReportController<RptVipPlusSaleClassDTO>
    {
        public RptVipPlusSaleClassController()
            : base(new RptVipPlusSaleClassAppService())
        {

        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusSaleClassDTO> Query(JObject data)
        {
            // The JObject is changed in place, and JObject.Add throws if the body already holds
            // one of these names, so the values always come from Gvar rather than the request.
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
        public override QueryListResponseDTO<RptVipPlusSaleClassDTO> QueryPrintData(JObject data)
        {
            // Same three keys as Query, added before the print data is fetched.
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
            // Export gets the identical additions so its input lines up with Query.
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
            // Summary creation receives the keys too; a null body would fail here, since nothing
            // checks it first.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.CreateReportSum(data);
        }
    }
}
