/*
 * Detail-level report controller that follows the same pattern as the item report. For print,
 * export and sum requests it adds IsVipOnly, sale_flag and sale_id from Gvar in GlobalContext to
 * the incoming JObject, then passes the request to the base handler. The detail app service is
 * handed to the base constructor. Grid Query is left to the base unchanged.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptVipFenxiaoTichengQueryItemTichengDetailController : BaseReportController<RptVipFenxiaoTichengQueryItemTichengDetailDTO>
    {
        public RptVipFenxiaoTichengQueryItemTichengDetailController()
            : base(new RptVipFenxiaoTichengQueryItemTichengDetailAppService())
        {

        }

        public override QueryListResponseDTO<RptVipFenxiaoTichengQueryItemTichengDetailDTO> QueryPrintData(JObject data)
        {
            // The three adds go onto the caller's JObject in this order. Each one throws
            // ArgumentException on a name the request already holds, and in that case the base
            // call is never reached.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Export(data);
        }

        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
