/*
 * Exposes the baby structural analysis report through the shared report controller base and its
 * dedicated app service. Every endpoint first stamps the VIP-only flag and the sale flag and id
 * from GlobalContext.Gvar into the request JSON. The grid, print, export and summary paths
 * therefore share one scope that the caller cannot choose.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipStructuralAnalysisQueryBabyController : BaseReportController<RptVipStructuralAnalysisQueryBabyDTO>
    {
        /// <summary>
        /// The base controller owns the app service passed here and routes all four report
        /// operations to it.
        /// </summary>
        public RptVipStructuralAnalysisQueryBabyController() : base(new RptVipStructuralAnalysisQueryBabyAppService())
        {
        }
        public override GridResponseDTO<RptVipStructuralAnalysisQueryBabyDTO> Query(JObject data)
        {
            // The caller's JObject is changed in place, and the three values are read from
            // GlobalContext.Gvar on every call rather than kept by the controller.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipStructuralAnalysisQueryBabyDTO> QueryPrintData(JObject data)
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
            // The summary call gets the same three keys as the other operations, so the base
            // builds its totals over the same scope as the grid.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
