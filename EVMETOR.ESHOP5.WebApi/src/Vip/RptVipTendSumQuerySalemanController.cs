/*
 * Exposes the tend-sum salesman report through the shared report controller base, backed by its
 * own app service. The four overrides each append IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar to the JSON filter and then delegate. The grid, print data, export and
 * summary endpoints therefore share one scope taken from global context, not from the client.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipTendSumQuerySalemanController : BaseReportController<RptVipTendSumQuerySalemanDTO>
    {
        /// <summary>
        /// A new app service is built for each controller instance and given to the base.
        /// </summary>
        public RptVipTendSumQuerySalemanController() : base(new RptVipTendSumQuerySalemanAppService())
        {
        }
        public override GridResponseDTO<RptVipTendSumQuerySalemanDTO> Query(JObject data)
        {
            // These names must not already exist in the request, because JObject.Add throws on a
            // duplicate property. A null body throws before the base is called.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipTendSumQuerySalemanDTO> QueryPrintData(JObject data)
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
            // The summary call gets the same scope as Query, so its totals agree with what the
            // grid lists.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
