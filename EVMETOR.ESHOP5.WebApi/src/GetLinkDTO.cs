using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 获取用户协议链接
    /// </summary>
    public class GetLinkDTO
    {
        /// <summary>
        /// 隐私协议Url
        /// </summary>
        public string PrivacyUrl { get; set; }
        /// <summary>
        /// 商家协议Url
        /// </summary>
        public string BusinessUrl { get; set; }
    }
}
