/*
 * Report controller for the payment-period breakdown of Plus member purchase savings. Query,
 * print, export and sum each add IsVipOnly, sale_flag and sale_id from Gvar in GlobalContext to
 * the caller's JObject, then delegate to the base handler. Because all four actions add the same
 * keys, the grid, printout, export and sum are requested with matching inputs. None of these
 * actions carries ValueAddedActionFilter.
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
    /// Plus会员购物节省-付款期查询控制器
    /// </summary>
    public class RptVipPlusPurchaseSavePayWayController : BaseReportController<RptVipPlusPurchaseSavePayWayDTO>
    {
        public RptVipPlusPurchaseSavePayWayController()
            : base(new RptVipPlusPurchaseSavePayWayAppService())
        {

        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override GridResponseDTO<RptVipPlusPurchaseSavePayWayDTO> Query(JObject data)
        {
            // The keys are appended to the request object itself, in this order. If the body
            // already has one of these names, JObject.Add throws ArgumentException and the base
            // Query is not reached.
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
        public override QueryListResponseDTO<RptVipPlusPurchaseSavePayWayDTO> QueryPrintData(JObject data)
        {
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
            // Export receives the same three keys as Query, so an exported file is requested with
            // the same inputs as the grid the user sees.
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
