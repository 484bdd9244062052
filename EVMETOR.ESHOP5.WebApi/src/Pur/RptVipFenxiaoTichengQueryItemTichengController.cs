/*
 * Report controller that adds three keys, IsVipOnly, sale_flag and sale_id, to each print, export
 * and sum request and then hands it to the base handler. The values come from Gvar in
 * GlobalContext and are read when the action is called. Query is not overridden here, so grid
 * queries reach the base without these keys.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptVipFenxiaoTichengQueryItemTichengController : BaseReportController<RptVipFenxiaoTichengQueryItemTichengDTO>
    {
        public RptVipFenxiaoTichengQueryItemTichengController()
            : base(new RptVipFenxiaoTichengQueryItemTichengAppService())
        {

        }

        public override QueryListResponseDTO<RptVipFenxiaoTichengQueryItemTichengDTO> QueryPrintData(JObject data)
        {
            // JObject.Add throws ArgumentException if the request already holds a property of the
            // same name, so request bodies must not carry any of these three keys.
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
