/*
 * Serves the save-query report through BaseReportController and adds global values to every
 * request before passing it on. IsVipOnly, sale_flag and sale_id are read from GlobalContext.Gvar
 * and appended to the JSON for query, print, export and summary calls. A request that already has
 * one of those property names fails, because JObject.Add will not replace an existing property.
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
    public class RptSpecSaveComsumSaveQueryController : BaseReportController<RptSpecSaveComsumSaveQueryDTO>
    {
        public RptSpecSaveComsumSaveQueryController()
            : base(new RptSpecSaveComsumSaveQueryAppService())
        {
        }

        /// <summary>
        /// The request JObject is changed in place, so the base method sees the added properties.
        /// </summary>
        public override GridResponseDTO<RptSpecSaveComsumSaveQueryDTO> Query(JObject data)
        {

            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptSpecSaveComsumSaveQueryDTO> QueryPrintData(Newtonsoft.Json.Linq.JObject data)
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
        /// Adds the same three values before the summary is built.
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
