/*
 * Serves the tend-sum item report: a thin layer over the shared report controller base and its own
 * app service. All four overrides add the VIP-only flag and the sale flag and id from
 * GlobalContext.Gvar to the request JSON before calling the base. This keeps grid, print, export
 * and summary results under one server-side scope.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipTendSumQueryItemController : BaseReportController<RptVipTendSumQueryItemDTO>
    {
        /// <summary>
        /// The base keeps the app service passed here and forwards all report work to it.
        /// </summary>
        public RptVipTendSumQueryItemController() : base(new RptVipTendSumQueryItemAppService())
        {
        }
        public override GridResponseDTO<RptVipTendSumQueryItemDTO> Query(JObject data)
        {
            // data is changed in place rather than copied, so the caller's object holds the three
            // extra properties after the call. Resending the same object would therefore make
            // JObject.Add throw on the duplicate names.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipTendSumQueryItemDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            // Export repeats the same three additions that Query makes.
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
