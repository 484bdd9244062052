/*
 * Report controller for the summary report. For print, export and sum it puts IsVipOnly, sale_flag
 * and sale_id, read from Gvar in GlobalContext at call time, into the request before delegating to
 * the base handler. Query is not overridden, so grid queries pass through without these keys.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptVipFenxiaoTichengQueryTichengController : BaseReportController<RptVipFenxiaoTichengQueryTichengDTO>
    {
        public RptVipFenxiaoTichengQueryTichengController()
            : base(new RptVipFenxiaoTichengQueryTichengAppService())
        {

        }

        public override QueryListResponseDTO<RptVipFenxiaoTichengQueryTichengDTO> QueryPrintData(JObject data)
        {
            // These keys must not already be in the request body, because JObject.Add rejects a
            // duplicate name with ArgumentException.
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
