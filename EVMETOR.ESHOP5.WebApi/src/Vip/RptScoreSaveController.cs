/*
 * Serves the score save report. Each of Query, QueryPrintData, Export and CreateReportSum adds
 * IsVipOnly, sale_flag and sale_id, read from GlobalContext.Gvar, to the incoming JObject. Each
 * then delegates to the base controller action of the same name with that object. The base class
 * was given an RptScoreSaveAppService when the controller was built.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptScoreSaveController : BaseReportController<RptScoreSaveDTO>
    {
        public RptScoreSaveController() : base(new RptScoreSaveAppService()) { }
        public override GridResponseDTO<RptScoreSaveDTO> Query(JObject data)
        {
            // Add throws on a property name that is already present, so these keys must not come
            // from the client. Gvar is read directly, so a null Gvar ends the request with a
            // NullReferenceException.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptScoreSaveDTO> QueryPrintData(JObject data)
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
