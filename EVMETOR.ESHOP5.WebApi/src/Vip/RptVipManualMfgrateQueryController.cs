/*
 * Serves the RptVipManualMfgrateQuery report through the shared report base, with its service
 * created in the constructor. Every override follows the same two steps in a fixed order: first it
 * adds IsVipOnly, sale_flag and sale_id from the global context to the request JSON, then it
 * returns the base result. The base is therefore never reached from these entry points without
 * those keys.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipManualMfgrateQueryController : BaseReportController<RptVipManualMfgrateQueryDTO>
    {
        public RptVipManualMfgrateQueryController()
            : base(new RptVipManualMfgrateQueryAppService())
        {
        }
        public override GridResponseDTO<RptVipManualMfgrateQueryDTO> Query(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// Adding the keys mutates the caller's JObject, so reusing the same object for a second
        /// call would hit a duplicate-name exception.
        /// </summary>
        public override QueryListResponseDTO<RptVipManualMfgrateQueryDTO> QueryPrintData(JObject data)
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
        /// The three Adds run in sequence, so if the second one throws, IsVipOnly has already been
        /// added to data.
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
