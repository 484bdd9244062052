using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 用户协议调用返回结果
    /// </summary>
    public class UserAgreementResponse
    {
        /// <summary>
        /// 状态
        /// </summary>
        public bool Status { get; set; }
        /// <summary>
        /// 是否阅读
        /// </summary>
        public bool IsRead { get; set; }
        /// <summary>
        /// 链接
        /// </summary>
        public string Link { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string Info { get; set; }
    }
}
