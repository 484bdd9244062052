/*
 * Serves the recharge-flow report through BaseReportController and adds three global values before
 * each base call. It puts IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar into the
 * request JSON for querying, printing, exporting and building the summary. Because JObject.Add
 * throws when a property name already exists, a request that sends any of those keys fails rather
 * than overriding them.
 */
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSpecSaveComsumRechargeFlowController : BaseReportController<RptSpecSaveComsumRechargeFlowDTO>
    {
        public RptSpecSaveComsumRechargeFlowController()
            : base(new RptSpecSaveComsumRechargeFlowAppService())
        {
        }
        /// <summary>
        /// The three properties are added to the caller's JObject itself before it goes to the base
        /// method.
        /// </summary>
        public override GridResponseDTO<RptSpecSaveComsumRechargeFlowDTO> Query(JObject data)
        {

            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSpecSaveComsumRechargeFlowDTO> QueryPrintData(Newtonsoft.Json.Linq.JObject data)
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

        /// <summary>
        /// The summary build gets the same injected values, so its filtering can match that of
        /// Query.
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
