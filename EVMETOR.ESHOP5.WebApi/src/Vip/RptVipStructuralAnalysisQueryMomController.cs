/*
 * Exposes the mom structural analysis report through the shared report controller base, backed by
 * its own app service. Before any of the four overrides delegates, it adds three properties taken
 * from GlobalContext.Gvar to the request JSON: IsVipOnly, sale_flag and sale_id. As a result,
 * queries, print data, exports and summaries are filtered alike.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipStructuralAnalysisQueryMomController : BaseReportController<RptVipStructuralAnalysisQueryMomDTO>
    {
        /// <summary>
        /// Each controller instance gets its own new app service, and the base uses it for every
        /// report operation.
        /// </summary>
        public RptVipStructuralAnalysisQueryMomController() : base(new RptVipStructuralAnalysisQueryMomAppService())
        {
        }
        public override GridResponseDTO<RptVipStructuralAnalysisQueryMomDTO> Query(JObject data)
        {
            // If the posted JSON already holds any of these names, JObject.Add throws and the
            // request fails. The three keys must be added before base.Query, because the base
            // reads the filter from data.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipStructuralAnalysisQueryMomDTO> QueryPrintData(JObject data)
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
            // The summary request must carry the same scope keys as Query, or its totals would not
            // match the rows shown in the grid.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
