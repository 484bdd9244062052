/*
 * Report controller for RptSaveAndPayDTO that adds just the session's IsVipOnly flag to each
 * request JObject and then calls the matching BaseReportController method. All four overrides
 * follow this order, and none of them adds sale_flag or sale_id. A new RptSaveAndPayAppService is
 * passed to the base constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptSaveAndPayController : BaseReportController<RptSaveAndPayDTO>
    {
        public RptSaveAndPayController()
            : base(new RptSaveAndPayAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptSaveAndPayDTO> Query(JObject data)
        {
            // If the body already includes IsVipOnly, JObject.Add throws, so only the
            // GlobalContext.Gvar value can reach the base layer.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptSaveAndPayDTO> QueryPrintData(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.Export(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.CreateReportSum(data);
        }
    }
}
