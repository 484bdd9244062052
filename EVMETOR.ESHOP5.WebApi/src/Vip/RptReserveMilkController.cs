/*
 * Report controller for RptReserveMilkDTO whose four overrides each add only the IsVipOnly flag
 * from GlobalContext.Gvar to the request JObject before calling the base method of the same name.
 * No sale_flag or sale_id is added here. The constructor gives the base class a fresh
 * RptReserveMilkAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    public class RptReserveMilkController : BaseReportController<RptReserveMilkDTO>
    {
        public RptReserveMilkController()
            : base(new RptReserveMilkAppService())
        { }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override GridResponseDTO<RptReserveMilkDTO> Query(JObject data)
        {
            // An IsVipOnly key already in the body makes JObject.Add throw, so any call that
            // succeeds carries the server's value.
            data.Add(new JProperty("IsVipOnly", GlobalContext.Gvar.IsVipOnly));
            return base.Query(data);
        }

        /// <summary>
        /// 重写基类方法，目的是把ERP基础数据的权限传入到appservice层
        /// </summary>
        public override QueryListResponseDTO<RptReserveMilkDTO> QueryPrintData(JObject data)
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
