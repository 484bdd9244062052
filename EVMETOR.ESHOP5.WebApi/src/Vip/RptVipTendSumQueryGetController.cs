/*
 * Serves the tend-sum "Get" report variant by wrapping the shared report controller base around
 * its dedicated app service. Each override copies three values from GlobalContext.Gvar into the
 * JSON filter, then calls the matching base method. The controller adds nothing else, so the base
 * and its app service decide what is queried, printed, exported or summed.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipTendSumQueryGetController : BaseReportController<RptVipTendSumQueryGetDTO>
    {
        /// <summary>
        /// The app service is created inline, so this controller builds one for every instance.
        /// </summary>
        public RptVipTendSumQueryGetController() : base(new RptVipTendSumQueryGetAppService())
        {
        }
        public override GridResponseDTO<RptVipTendSumQueryGetDTO> Query(JObject data)
        {
            // The three keys come from GlobalContext.Gvar at request time. A duplicate name
            // already present in data makes JObject.Add throw.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipTendSumQueryGetDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }
        public override ExportResponseDTO Export(JObject data)
        {
            // Export gets the same scope keys as Query, so the exported file covers the rows the
            // grid returns.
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
