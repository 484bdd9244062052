/*
 * Report controller for Plus member goods that adds one action, StopPlusGoods, which passes a
 * flowId to the app service's method of the same name. A missing data object or flowId returns
 * success = false with an ArgNull message. A false result from the service returns a fixed failure
 * message, and an exception from the service returns its text.
 */
using EVMETOR.ESHOP5.Application.Vip;
using System.Web.Http;
using System;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// Plus会员商品查询控制器
    /// </summary>
    public class RptVipPlusGoodsQueryController : BaseReportController<RptVipPlusGoodsQueryDTO>
    {
        /// <summary>
        /// Casts BaseAS with as, so it is null if BaseAS holds another app service type.
        /// </summary>
        RptVipPlusGoodsQueryAppService AS { get { return BaseAS as RptVipPlusGoodsQueryAppService; } }
        public RptVipPlusGoodsQueryController()
            : base(new RptVipPlusGoodsQueryAppService())
        {

        }

        /// <summary>
        /// 终止Plus会员商品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public BaseResponseDTO StopPlusGoods([FromBody]JObject data)
        {
            BaseResponseDTO response = new BaseResponseDTO();
            if (data == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "data");
                return response;
            }

            if (data["flowId"] == null)
            {
                response.success = false;
                response.message = string.Format(Message.ArgNull, "flowId");
                return response;
            }

            // The decimal conversion runs before the try block, so a flowId that cannot convert is
            // not turned into an error response by this method.
            decimal flowId = data["flowId"].ToObject<decimal>();

            try
            {
                var success = AS.StopPlusGoods(flowId);
                if (!success)
                {
                    response.success = false;
                    response.message = "终止PLUS会员商品失败！";
                }
                // When the service returns true, success keeps the value a new BaseResponseDTO
                // starts with.
                return response;
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = ex.Message;
                return response;
            }
        }
    }
}
