/*
 * A response that carries a single typed value plus an integer count on top of the BaseResponseDTO
 * fields.
 */
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 查询通知响应
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class QueryOneResponseDTO<T> : BaseResponseDTO
    {
        public T data { get; set; }
        /// <summary>
        /// Set independently of data and 0 when unassigned.
        /// </summary>
        public int count { get; set; }
    }
}
