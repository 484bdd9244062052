/*
 * Exposes the month-on-month branch report through the base report controller and adds request
 * context before delegating. Each of the four overridden actions (query, print data, export and
 * summary creation) appends IsVipOnly, sale_flag and sale_id from GlobalContext.Gvar to the
 * request JObject, then calls the base implementation. Every output of the report is therefore
 * filtered with the same values.
 */
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptMonthOnMonthBasisBranchController : BaseReportController<RptMonthOnMonthBasisBranchDTO>
    {
        public RptMonthOnMonthBasisBranchController()
            : base(new RptMonthOnMonthBasisBranchAppService())
        { }

         [HttpPost]
        [ValueAddedActionFilter(ValueAdded = "vafunc_19")]
        public override GridResponseDTO<RptMonthOnMonthBasisBranchDTO> Query(JObject data)
        {
            // JObject.Add throws if the request already contains IsVipOnly, sale_flag or sale_id,
            // so a client sending any of these keys gets an exception instead of overriding them.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));

            return base.Query(data);
        }

        public override QueryListResponseDTO<RptMonthOnMonthBasisBranchDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));

            return base.QueryPrintData(data);
        }

        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));

            return base.Export(data);
        }

        /// <summary>
        /// The summary step receives the same three values as Query, so it is built under the same
        /// filters as the query.
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", EVMETOR.ESHOP5.PublicComponent.GlobalContext.Gvar.Sale_id));

            return base.CreateReportSum(data);
        }
    }
}
