/*
 * Serves the VIP type contribution rate report as a thin layer over the shared report controller
 * base and its own app service. Every override injects IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar into the incoming JSON and then calls the base method of the same name.
 * Querying, printing, exporting and summing therefore work over one scope.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipTypeContributionRateController : BaseReportController<RptVipTypeContributionRateDTO>
    {
        /// <summary>
        /// Each instance creates its own app service, which the base then uses for all four
        /// operations.
        /// </summary>
        public RptVipTypeContributionRateController() : base(new RptVipTypeContributionRateAppService())
        {
        }
        public override GridResponseDTO<RptVipTypeContributionRateDTO> Query(JObject data)
        {
            // The caller's JObject is changed in place. If any of the three names is already
            // present, JObject.Add throws before the base runs.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipTypeContributionRateDTO> QueryPrintData(JObject data)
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
            // The summary is built over the same scope as the grid, so the two results line up.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
