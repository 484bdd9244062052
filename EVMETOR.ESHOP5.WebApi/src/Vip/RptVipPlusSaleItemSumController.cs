/*
 * Exposes the RptVipPlusSaleItemSum report through BaseReportController, backed by a
 * RptVipPlusSaleItemSumAppService made in the constructor. Each of the four overrides appends
 * IsVipOnly, sale_flag and sale_id from Gvar to the incoming JObject, then calls the base method.
 * Grid, print, export and summary requests all carry the same three values.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipPlusSaleItemSumController : BaseReportController<RptVipPlusSaleItemSumDTO>
    {
        public RptVipPlusSaleItemSumController()
            : base(new RptVipPlusSaleItemSumAppService())
        {

        }
        /// <summary>
        /// 重写父类方法，加默认查询条件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusSaleItemSumDTO> Query(JObject data)
        {
            // Changes the request object in place; JObject.Add throws if any of these names is
            // already in the body, so the three values can only come from Gvar.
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
        public override QueryListResponseDTO<RptVipPlusSaleItemSumDTO> QueryPrintData(JObject data)
        {
            // Same keys as Query for the print data.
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
            // Export gets the identical additions.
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
            // Summary creation also receives the three keys; a null body is not checked before
            // this mutation.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));

            return base.CreateReportSum(data);
        }
    }
}
