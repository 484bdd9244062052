/*
 * Serves the tend-sum save report by delegating to the shared report controller base, which works
 * through its dedicated app service. Before calling the base, each of the four overrides puts
 * three values from GlobalContext.Gvar into the request JSON. The query, print, export and summary
 * paths then all run under the same VIP-only and sale scope.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipTendSumQuerySaveController : BaseReportController<RptVipTendSumQuerySaveDTO>
    {
        /// <summary>
        /// The base holds this app service and uses it for every operation the class overrides.
        /// </summary>
        public RptVipTendSumQuerySaveController() : base(new RptVipTendSumQuerySaveAppService())
        {
        }
        public override GridResponseDTO<RptVipTendSumQuerySaveDTO> Query(JObject data)
        {
            // The values are read fresh from GlobalContext.Gvar on each request. JObject.Add
            // rejects a name that the posted JSON already contains.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipTendSumQuerySaveDTO> QueryPrintData(JObject data)
        {
            // Print data is scoped the same way as Query, so the printout matches the grid.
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
