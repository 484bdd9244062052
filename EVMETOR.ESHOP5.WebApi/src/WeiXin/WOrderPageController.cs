/*
 * Exposes one POST action that returns a token string for a caller-supplied func value. GetToken
 * checks that the body and its func key exist, hands func to WOrderPageAppService through the WPAS
 * cast, and copies the token into the response data only when the service reports success. A
 * service failure or any exception comes back as success false with a message instead of an HTTP
 * error.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.WeiXin
{
    public class WOrderPageController : BaseReportController<WOrderPageDTO>
    {
        public WOrderPageController()
            : base(new WOrderPageAppService())
        {
        }

        protected WOrderPageAppService WPAS
        {
            // The cast depends on the constructor passing a WOrderPageAppService; any other
            // service type makes GetToken throw InvalidCastException.
            get { return (WOrderPageAppService)this.BaseAS; }
        }

        [HttpPost]
        public virtual QueryOneResponseDTO<string> GetToken([FromBody]JObject data)
        {
            QueryOneResponseDTO<string> res = new QueryOneResponseDTO<string>();
            try
            {
                #region 参数
                if (data == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "data");
                    return res;
                }
                if (data["func"] == null)
                {
                    res.success = false;
                    res.message = string.Format(Message.ArgNull, "func");
                    return res;
                }

                // func is passed to the service as sent, with no trimming or check on its value.
                string func = data["func"].ToObject<string>();

                // msg and resData start empty and are filled by the service through its ref
                // parameters.
                string msg = string.Empty;
                string resData = string.Empty;

                #region 调用AppService
                // A false result returns the service message and leaves data unset; the token is
                // returned only on success.
                bool state = WPAS.GetToken(func,ref resData, ref msg);

                if (!state)
                {
                    res.success = false;
                    res.message = msg;
                    return res;
                }
                #endregion

                //Token返回
                res.data = resData;
                return res;
                #endregion
            }
            catch (Exception ex)
            {
                res.success = false;
                res.message = ex.Message;
                return res;
            }
        }
    }
}
