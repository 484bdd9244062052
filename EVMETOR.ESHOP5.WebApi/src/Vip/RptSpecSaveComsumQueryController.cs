/*
 * Serves a report through BaseReportController, with every query, print, export and summary call
 * first receiving three global values. These are IsVipOnly, sale_flag and sale_id, read from
 * GlobalContext.Gvar and added to the request JSON before the base method runs. JObject.Add throws
 * if the request already has a property with one of those names.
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
    public class RptSpecSaveComsumQueryController : BaseReportController<RptSpecSaveComsumQueryDTO>
    {
        public RptSpecSaveComsumQueryController()
            : base(new RptSpecSaveComsumQueryAppService())
        {
        }
        /// <summary>
        /// The request object is changed in place. The global values are added as new properties,
        /// never merged with ones the client sent.
        /// </summary>
        public override GridResponseDTO<RptSpecSaveComsumQueryDTO> Query(JObject data)
        {

            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSpecSaveComsumQueryDTO> QueryPrintData(Newtonsoft.Json.Linq.JObject data)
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
        /// The summary build gets the same three values as the other report calls.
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
