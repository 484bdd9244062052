/*
 * WeChat Web API endpoints: Config is open to anonymous callers and returns a shop's WeChat setup,
 * while PostConfig, ConfigState and BindWeiXinUser require EvmetorAuthorize. Each action hands its
 * work to the WeiXinService in _weiXin or reads WeChat flags and codes from GlobalContext.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.WebApi.WeiXin
{
    /// <summary>
    /// 微信webapi
    /// </summary>
    public class WeiXinController : ApiController
    {
        /// <summary>
        /// Set in the constructor, so each controller instance works with its own WeiXinService.
        /// </summary>
        private IWeiXinService _weiXin;
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeiXinController()
        {
            _weiXin = new WeiXinService();
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="shopCode"></param>
        /// <returns></returns>
        [HttpGet]
        [System.Web.Http.AllowAnonymous]
        public object Config(string shopCode)
        {
            return _weiXin.SetWeiXinConfiguration(shopCode);
        }

        /// <summary>
        /// 提交服务器配置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [EvmetorAuthorize]
        public object PostConfig()
        {
            string url = Request.RequestUri.AbsoluteUri.Substring(0,
                Request.RequestUri.AbsoluteUri.IndexOf("api"));
            return _weiXin.PostWeiXinConfiguration(url);
        }

        /// <summary>
        /// 获取配置状态
        /// </summary>
        /// <returns></returns>
        [EvmetorAuthorize]
        [HttpGet]
        public object ConfigState()
        {
            // State is whether WeChat login is enabled, read from GlobalContext.EnableWeiXinLogin.
            return new WeiXinResultDTO
            {
                State = GlobalContext.EnableWeiXinLogin
            };
        }

        /// <summary>
        /// 微信用码绑定操作员
        /// </summary>
        /// <param name="operId"></param>
        /// <returns></returns>
        [HttpGet]
        [EvmetorAuthorize]
        public object BindWeiXinUser(string operId)
        {
            if (string.IsNullOrEmpty(operId))
            {
                #region 取微信号错误请求页
                // A null or empty operId returns serialized JSON text with State false and never
                // reaches the service.
                return JsonConvert.SerializeObject(new WeiXinResultDTO { State = false, Message = "参数失败" });
                #endregion
            }

            // The system-wide WeChat code from GlobalContext.Gvar is sent along with the operator
            // id.
            return _weiXin.BindOperWeiXinUser(operId, GlobalContext.Gvar.WxSysCode);
        }

        /// <summary>
        /// 创建查询条件值参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Dictionary<string, object> CreateQueryParamDic(JObject data)
        {
            Dictionary<string, object> queryParam = new Dictionary<string, object>();
            // A null body gives an empty dictionary rather than null.
            if (data == null)
            {
                return queryParam;
            }

            //遍历接收的参数，添加到字典中
            foreach (JProperty item in data.Properties())
            {
                // Values stay as JToken objects; JObject keeps property names unique, so Add meets
                // no duplicate key.
                queryParam.Add(item.Name, item.Value);
            }
            return queryParam;
        }
        
    }
}
