/*
 * Report endpoints for RptJCQueryNoLimitCountDTO that copy the session's IsVipOnly, sale_flag and
 * sale_id from GlobalContext.Gvar into the incoming JObject and then pass that same object on to
 * the matching BaseReportController method. All four overrides (query, print data, export and
 * summary creation) add the keys first and delegate second. The base class and the app service
 * therefore see these server values next to the client's own filters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptJCQueryNoLimitCountController : BaseReportController<RptJCQueryNoLimitCountDTO>
    {
        /// <summary>
        /// Each controller instance creates its own RptJCQueryNoLimitCountAppService and hands it
        /// to the base constructor.
        /// </summary>
        public RptJCQueryNoLimitCountController()
            : base(new RptJCQueryNoLimitCountAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptJCQueryNoLimitCountDTO> Query(JObject data)
        {
            // JObject.Add throws if the body already holds a key with the same name, so a client
            // that sends IsVipOnly, sale_flag or sale_id makes the call throw instead of replacing
            // the server values.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptJCQueryNoLimitCountDTO> QueryPrintData(JObject data)
        {
            // data is changed in place, so the three added keys stay on the caller's object after
            // the call returns.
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
