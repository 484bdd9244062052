/*
 * Serves the RptJCQueryRechargeDetailDTO report and injects IsVipOnly, sale_flag and sale_id from
 * GlobalContext.Gvar into every request before delegating. Each override mutates the same JObject
 * it receives and then calls the base method of the same name. The base layer and the app service
 * passed in the constructor therefore get those settings as ordinary request fields.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptJCQueryRechargeDetailController : BaseReportController<RptJCQueryRechargeDetailDTO>
    {
        /// <summary>
        /// A new RptJCQueryRechargeDetailAppService is built per controller instance and given to
        /// the base class.
        /// </summary>
        public RptJCQueryRechargeDetailController()
            : base(new RptJCQueryRechargeDetailAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptJCQueryRechargeDetailDTO> Query(JObject data)
        {
            // The three keys must be absent from the client body, because JObject.Add throws on a
            // duplicate name and the base query is then never reached.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", GlobalContext.Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", GlobalContext.Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptJCQueryRechargeDetailDTO> QueryPrintData(JObject data)
        {
            // The keys are added in the same order in every override, so print data sees exactly
            // the fields the grid query saw.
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
