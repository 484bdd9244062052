using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Net.Http;
using System.Net.Http.Headers;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.TS;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 上传响应实体
    /// </summary>
    public class UploadResponseDTO : BaseResponseDTO
    {
        /// <summary>
        /// 文件拓展名
        /// </summary>
        public string fileExtension { get; set; }
        /// <summary>
        /// 文件服务器路径
        /// </summary>
        public string fileServerPath { get; set; }

    }
}
