/*
 * Serves one report through the shared report controller, which does the work through an
 * application service built in the constructor. Each of the four overrides copies the same three
 * values from GlobalContext.Gvar into the caller's JSON and then defers to the base method. As a
 * result, query, print, export and summary requests all reach the base with those keys set.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipCanSumController : BaseReportController<RptVipCanSumDTO>
    {
        /// <summary>
        /// The service object goes straight to the base constructor, and this class keeps no
        /// reference of its own.
        /// </summary>
        public RptVipCanSumController()
            : base(new RptVipCanSumAppService())
        {
        }
        public override GridResponseDTO<RptVipCanSumDTO> Query(JObject data)
        {
            // JObject.Add throws when the name already exists, so a request that itself sends
            // IsVipOnly, sale_flag or sale_id fails here instead of replacing the global value.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipCanSumDTO> QueryPrintData(JObject data)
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
