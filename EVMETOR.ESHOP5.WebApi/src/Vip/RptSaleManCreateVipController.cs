/*
 * Serves the RptSaleManCreateVipDTO report, writing IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar into each request before handing it to BaseReportController. Every override
 * mutates the JObject it receives and passes that same object to the base method. The base layer
 * and the app service built in the constructor therefore see the session values as normal request
 * fields.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaleManCreateVipController : BaseReportController<RptSaleManCreateVipDTO>
    {
        /// <summary>
        /// Each controller instance owns a newly created RptSaleManCreateVipAppService.
        /// </summary>
        public RptSaleManCreateVipController()
            : base(new RptSaleManCreateVipAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptSaleManCreateVipDTO> Query(JObject data)
        {
            // The client body must not contain these names: JObject.Add throws on a duplicate,
            // which stops the call before base.Query.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptSaleManCreateVipDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override ExportResponseDTO Export(JObject data)
        {
            // Export adds the same three keys as Query, so an exported file matches the grid's
            // filtering.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Export(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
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
