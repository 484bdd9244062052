/*
 * Serves the VIP contribution-rate report through the shared BaseReportController pipeline, backed
 * by a RptVipContributionRateAppService built in the constructor. Each of the four overridden
 * entry points (query, print data, export and summary creation) adds the same three
 * GlobalContext.Gvar values, IsVipOnly, sale_flag and sale_id, to the incoming JObject and then
 * passes it to the base implementation. The app service therefore receives these filters whatever
 * the client sent.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipContributionRateController : BaseReportController<RptVipContributionRateDTO>
    {
        public RptVipContributionRateController() : base(new RptVipContributionRateAppService())
        {
        }

        public override GridResponseDTO<RptVipContributionRateDTO> Query(JObject data)
        {
            // JObject.Add throws if a property with that name already exists, so a request body
            // that already carries IsVipOnly, sale_flag or sale_id fails here and is not
            // overwritten.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptVipContributionRateDTO> QueryPrintData(JObject data)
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
