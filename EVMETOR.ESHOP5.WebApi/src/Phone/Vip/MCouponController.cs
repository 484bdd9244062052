/*
 * Exposes gift-coupon lookup and redemption over HTTP POST, each reading a gift_no string from a
 * JSON body. Both actions validate the body the same way, then call the MCouponAppService that the
 * constructor hands to the base class and read back through BaseAS. Validation failures and
 * service exceptions are reported through success and message on the returned DTO instead of being
 * thrown.
 */
using EVMETOR.ESHOP5.Application.Phone.Vip;
using System;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Phone.Vip
{
    /// <summary>
    /// 礼券模块
    /// </summary>
    public class MCouponController : BaseController
    {
        /// <summary>
        /// The service instance given here is what both actions later cast BaseAS back to.
        /// </summary>
        public MCouponController()
            : base(new MCouponAppService())
        {
        }

        /// <summary>
        /// 扫描获得礼券信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<MCouponDTO> GetCouponInfo([FromBody] JObject data)
        {
            var retDTO = new QueryOneResponseDTO<MCouponDTO>();
            if (data == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "data");
                return retDTO;
            }
            // Catches only a missing key; an explicit JSON null passes here and is caught by the
            // empty check below, because ToObject<string> yields null for it.
            if (data["gift_no"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "gift_no");
                return retDTO;
            }
            string gift_no = data["gift_no"].ToObject<string>();
            if (string.IsNullOrEmpty(gift_no))
            {
                retDTO.success = false;
                retDTO.message = "礼券编号不能为空！";
                return retDTO;
            }

            var bllMC = (MCouponAppService)BaseAS;
            try
            {
                retDTO.data = bllMC.GetCouponInfo(gift_no);
                // A null result from the lookup is reported as a missing coupon rather than as a
                // successful empty response.
                if (retDTO.data == null)
                {
                    retDTO.success = false;
                    retDTO.message = "礼券不存在！";
                }
            }
            catch (System.Exception ex)
            {
                // Service exceptions become a failed response carrying the exception text, so the
                // action returns a DTO instead of an HTTP error.
                retDTO.success = false;
                retDTO.message = ex.Message;
            }

            return retDTO;
        }

        /// <summary>
        /// 核销礼券
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO VerifyCoupon([FromBody] JObject data)
        {
            var retDTO = new BaseResponseDTO();
            if (data == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "data");
                return retDTO;
            }
            if (data["gift_no"] == null)
            {
                retDTO.success = false;
                retDTO.message = string.Format(Message.ArgNull, "gift_no");
                return retDTO;
            }
            // Same validation as GetCouponInfo: a missing key, a JSON null or an empty string each
            // end the request with a failure message.
            string gift_no = data["gift_no"].ToObject<string>();
            if (string.IsNullOrEmpty(gift_no))
            {
                retDTO.success = false;
                retDTO.message = "礼券编号不能为空！";
                return retDTO;
            }

            var bllMC = (MCouponAppService)BaseAS;
            try
            {
                // The redemption result is the boolean from the service, called with a fixed
                // status code and label; only the message text depends on it.
                retDTO.success = bllMC.UpdateCouponStatus(gift_no, "3", "已核销");
                if(retDTO.success)
                {
                    retDTO.message = "核销成功！";
                }
                else
                {
                    retDTO.message = "核销失败！";
                }
            }
            catch (System.Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
            }

            return retDTO;
        }
    }
}
