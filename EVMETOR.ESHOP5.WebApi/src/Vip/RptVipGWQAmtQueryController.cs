/*
 * Serves the RptVipGWQAmtQuery report through the generic report base, building its application
 * service in the constructor. Each public override adds IsVipOnly, sale_flag and sale_id from the
 * global context to the request object and forwards it to the base class. The base therefore sees
 * the caller's own entries plus those three.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipGWQAmtQueryController : BaseReportController<RptVipGWQAmtQueryDTO>
    {
        public RptVipGWQAmtQueryController()
            : base(new RptVipGWQAmtQueryAppService())
        {
        }
        /// <summary>
        /// Because the caller's JObject is modified, a client cannot supply its own value for these
        /// three names: JObject.Add rejects a duplicate with an exception.
        /// </summary>
        public override GridResponseDTO<RptVipGWQAmtQueryDTO> Query(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        public override QueryListResponseDTO<RptVipGWQAmtQueryDTO> QueryPrintData(JObject data)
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
        /// The base result is returned as is, so the bool in the response comes from the base and
        /// its service, not from this class.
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
