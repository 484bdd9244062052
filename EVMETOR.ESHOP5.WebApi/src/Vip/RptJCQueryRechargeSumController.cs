/*
 * Wraps the RptJCQueryRechargeSumDTO report so that every base operation receives the session's
 * IsVipOnly, sale_flag and sale_id. Each of the four overrides adds these three properties to the
 * request JObject and then forwards that same object to the base implementation. The app service
 * created in the constructor is the one the base class is given for the work.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptJCQueryRechargeSumController : BaseReportController<RptJCQueryRechargeSumDTO>
    {
        /// <summary>
        /// Every construction creates a fresh RptJCQueryRechargeSumAppService for the base class.
        /// </summary>
        public RptJCQueryRechargeSumController()
            : base(new RptJCQueryRechargeSumAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptJCQueryRechargeSumDTO> Query(JObject data)
        {
            // If the request already contains any of these names, JObject.Add throws before
            // base.Query runs. A client therefore cannot supply its own values for them.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptJCQueryRechargeSumDTO> QueryPrintData(JObject data)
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
            // Export uses the same three server-side keys as Query, so an exported file is
            // filtered the same way as the grid.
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
