/*
 * Handles the RptVipInfoQuery report by wrapping the shared report controller around a service
 * created here. The four overridden operations keep no state of their own. Each only tacks the
 * three global values onto its request JSON and passes that same object to the base
 * implementation, returning the base's response.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipInfoQueryController : BaseReportController<RptVipInfoQueryDTO>
    {
        public RptVipInfoQueryController()
            : base(new RptVipInfoQueryAppService())
        {
        }
        /// <summary>
        /// Order matters here: the keys must be on data before base.Query runs, since this object
        /// is what the base receives.
        /// </summary>
        public override GridResponseDTO<RptVipInfoQueryDTO> Query(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipInfoQueryDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        /// <summary>
        /// Export is given the same three global values as Query, so an exported file and the grid
        /// are produced from identical extra parameters.
        /// </summary>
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
