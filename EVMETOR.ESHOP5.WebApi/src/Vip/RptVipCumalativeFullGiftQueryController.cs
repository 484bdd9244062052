/*
 * Exposes this report through the shared report controller, which does the work through the
 * application service passed to its constructor. All four overrides follow one pattern: they read
 * three values from GlobalContext.Gvar at the moment of the call, add them as properties on the
 * request JSON, and return whatever the base method returns unchanged.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipCumalativeFullGiftQueryController : BaseReportController<RptVipCumalativeFullGiftQueryDTO>
    {
        public RptVipCumalativeFullGiftQueryController()
            : base(new RptVipCumalativeFullGiftQueryAppService())
        {
        }
        public override GridResponseDTO<RptVipCumalativeFullGiftQueryDTO> Query(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        /// <summary>
        /// Print data gets the same global values as the grid, because the keys are added here too
        /// before the base call.
        /// </summary>
        public override QueryListResponseDTO<RptVipCumalativeFullGiftQueryDTO> QueryPrintData(JObject data)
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
        /// Values are read on each call, so a change to GlobalContext.Gvar between a query and its
        /// summary shows up in what the summary receives.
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
