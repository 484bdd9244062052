/*
 * Report controller for Plus member purchase savings. For all four report actions (query, print,
 * export and sum), it adds IsVipOnly, sale_flag and sale_id from Gvar in GlobalContext to the
 * request, then hands the request to the base handler. The values are read at call time, so each
 * action sees whatever Gvar holds when it runs. No action in this class is gated by
 * ValueAddedActionFilter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Web.Http;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// Plus会员购物节省查询控制器
    /// </summary>
    public class RptVipPlusPurchaseSaveController : BaseReportController<RptVipPlusPurchaseSaveDTO>
    {
        public RptVipPlusPurchaseSaveController()
            : base(new RptVipPlusPurchaseSaveAppService())
        {

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusPurchaseSaveDTO> Query(JObject data)
        {
            // Query is overridden here too, so grid queries carry the same keys as print and
            // export. A request that already carries any of these names makes JObject.Add throw
            // ArgumentException.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Query(data);
        }

        /// <summary>
        /// 查询打印数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryListResponseDTO<RptVipPlusPurchaseSaveDTO> QueryPrintData(JObject data)
        {
            // Uses the same three keys as Query, so print data is requested with the same inputs
            // as the grid.
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.QueryPrintData(data);
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override ExportResponseDTO Export(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.Export(data);
        }
        /// <summary>
        /// 创建报表求和
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override QueryOneResponseDTO<bool> CreateReportSum(JObject data)
        {
            data.Add(new JProperty("IsVipOnly", Gvar.IsVipOnly));
            data.Add(new JProperty("sale_flag", Gvar.Sale_flag));
            data.Add(new JProperty("sale_id", Gvar.Sale_id));
            return base.CreateReportSum(data);
        }
    }
}
