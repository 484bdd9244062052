/*
 * Routes the card-operation report through the shared report base, with one service instance
 * created per controller. Before each base call, the incoming JSON object is extended in place
 * with the global IsVipOnly, sale_flag and sale_id values. The order is fixed: the keys are added
 * first and the call is delegated after, or the base method would run without them.
 */
using System.Web.Http;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Vip;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptVipCardOperateQueryController : BaseReportController<RptVipCardOperateQueryDTO>
    {
        public RptVipCardOperateQueryController()
            : base(new RptVipCardOperateQueryAppService())
        {
        }
        /// <summary>
        /// A null data throws on the first Add. An object that already holds any of the three names
        /// throws on the matching Add, leaving the earlier keys added.
        /// </summary>
        public override GridResponseDTO<RptVipCardOperateQueryDTO> Query(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        public override QueryListResponseDTO<RptVipCardOperateQueryDTO> QueryPrintData(JObject data)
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
        /// The summary call gets the same three keys as the grid, print and export calls, so all
        /// four paths see identical global values.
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
