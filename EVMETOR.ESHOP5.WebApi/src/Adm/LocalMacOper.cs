/*
 * Keeps a per-machine identifier in a browser cookie named after the first path segment of the
 * request URL plus SISSMACFLAG, so each application path has its own flag. SetCurrentMac writes a
 * GUID into it and GetCurrentMac reads it back, giving an empty string when absent.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi.Adm
{
    /// <summary>
    /// 本机mac标识
    /// </summary>
    public class LocalMacOper
    {
        /// <summary>
        /// This is captured when the object is created, so an instance belongs to the request that
        /// created it.
        /// </summary>
        private HttpContext hctx = HttpContext.Current;
        #region 本机标识
        /// <summary>
        /// 获取当前mac
        /// </summary>
        /// <returns>当前mac</returns>
        public string GetCurrentMac()
        {
            var cookies = hctx.Request.Cookies;
            if (cookies[CurrentLib + "SISSMACFLAG"] != null)
            {
                return cookies[CurrentLib + "SISSMACFLAG"].Value;
            }
            return string.Empty;
        }
        /// <summary>
        /// 设置当前mac标识
        /// </summary>
        public bool SetCurrentMac(Guid mac)
        {
            var cookies = new HttpCookie(CurrentLib + "SISSMACFLAG");
            cookies.Value = mac.ToString();
            cookies.Expires = DateTime.MaxValue;
            hctx.Response.AppendCookie(cookies);
            return true;
        }
        #endregion

        private string CurrentLib
        {
            get
            {
                string rawUrl = HttpContext.Current.Request.RawUrl;
                int fisrtLibIndex = rawUrl.IndexOf("/");
                string libName = string.Empty;
                if (rawUrl.Count(t => t == '/') > 1)
                {
                    int secondLibIndex = rawUrl.IndexOf("/", fisrtLibIndex + 1);
                    // For example, RawUrl "/shop/api/x" gives indexes 0 and 5, so libName is
                    // "shop"; "/login" has one slash and yields an empty name.
                    libName = rawUrl.Substring(fisrtLibIndex + 1, secondLibIndex - fisrtLibIndex - 1);
                }
                return libName;
            }
        }
    }
}
