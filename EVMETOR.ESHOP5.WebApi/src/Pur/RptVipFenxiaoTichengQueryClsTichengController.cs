/*
 * Serves a second report through BaseReportController, backed by
 * RptVipFenxiaoTichengQueryClsTichengAppService. Its print, export and summary requests are
 * extended with IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar and then handed to the
 * base methods unchanged. Query is inherited as is and does not receive these three properties.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.WebApi.Vip;
namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 粉丝销售归类统计查询
    /// </summary>
    public class RptVipFenxiaoTichengQueryClsTichengController : BaseReportController<RptVipFenxiaoTichengQueryClsTichengDTO>
    {
        public RptVipFenxiaoTichengQueryClsTichengController()
            : base(new RptVipFenxiaoTichengQueryClsTichengAppService())
        {

        }
        /// <summary>
        /// The request is changed in place before it is delegated, so the base sees the added
        /// properties alongside the client's own keys.
        /// </summary>
        public override QueryListResponseDTO<RptVipFenxiaoTichengQueryClsTichengDTO> QueryPrintData(JObject data)
        {
            // A null body or an existing property with any of these three names makes this line
            // throw instead of reaching the base.
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.Export(data);

        }
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
