/*
 * Serves the birthday report. Each of the four report actions appends IsVipOnly, sale_flag and
 * sale_id from GlobalContext.Gvar to the posted JObject before calling the base action of the same
 * name. The data object is changed in place and then returned to the base. The
 * RptVipBirthdayAppService passed to the base constructor does the actual work.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipBirthdayController : BaseReportController<RptVipBirthdayDTO>
    {
        public RptVipBirthdayController() : base(new RptVipBirthdayAppService()){ }
        public override GridResponseDTO<RptVipBirthdayDTO> Query(JObject data)
        {
            // A duplicate key in the request makes JObject.Add throw rather than overwrite. A null
            // Gvar throws a NullReferenceException.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }
        /// <summary>
        /// Only this action in the file carries HttpPost, which limits it to POST requests in Web
        /// API.
        /// </summary>
        [HttpPost]
        public override QueryListResponseDTO<RptVipBirthdayDTO> QueryPrintData(JObject data)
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
