using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 用户协议实体
    /// </summary>
    public class UserAgreementDTO
    {
        /// <summary>
        /// 企业编号
        /// </summary>
        public string merchant_id { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string user_no { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// 加密狗号
        /// </summary>
        public string dog_no { get; set; }
        /// <summary>
        /// 产品编号
        /// </summary>
        public string product_no { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string product_name { get; set; }
        /// <summary>
        /// 营销服务IP
        /// </summary>
        public string ip_url { get; set; }
        /// <summary>
        /// 协议类型
        /// </summary>
        public string protocol_type { get; set; }
        /// <summary>
        /// 操作内容
        /// </summary>
        public string operation_info { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string tel_no { get; set; }
        /// <summary>
        /// firshop版本号
        /// </summary>
        public string version_no { get; set; }
    }
}
