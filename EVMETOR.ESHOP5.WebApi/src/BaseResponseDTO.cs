/*
 * Defines the common response shape used by the controllers, where success starts true and message
 * empty until an action records a failure, plus a generic variant that adds a master object.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi
{
    public class BaseResponseDTO
    {
        public BaseResponseDTO()
        {
            success = true;
            message = string.Empty;
            focus = null;
        }
        /// <summary>
        /// 成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 错误消息
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 光标
        /// </summary>
        public FocusHelper focus { get; set; }
    }
    public class ApproveResponseDTO<TMasterDTO> : BaseResponseDTO
    {
        public TMasterDTO master { get; set; }
    }
}
