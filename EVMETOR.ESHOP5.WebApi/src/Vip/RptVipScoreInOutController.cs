/*
 * Serves the VIP score in/out report by passing requests to the shared report controller base,
 * which works through its own app service. Each of the four overrides adds three values from
 * GlobalContext.Gvar to the incoming JSON filter before delegating. That way the grid query, print
 * data, export and summary calls all run under the same VIP-only and sale scope.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipScoreInOutController : BaseReportController<RptVipScoreInOutDTO>
    {
        /// <summary>
        /// A new app service is created for each controller instance and handed to the base, which
        /// does the actual reporting work.
        /// </summary>
        public RptVipScoreInOutController() : base(new RptVipScoreInOutAppService())
        {
        }
        public override GridResponseDTO<RptVipScoreInOutDTO> Query(JObject data)
        {
            // JObject.Add throws if the request already has a property with the same name, so a
            // client cannot send IsVipOnly, sale_flag or sale_id itself. A null data fails here,
            // before the base is reached.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipScoreInOutDTO> QueryPrintData(JObject data)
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
