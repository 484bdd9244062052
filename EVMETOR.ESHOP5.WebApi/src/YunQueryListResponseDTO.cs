/*
 * A list response that hides the base's typed data with a List<object>, so the rows may be of
 * mixed or untyped shape.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 一般列表查询响应
    /// </summary>
    /// <typeparam name="T">DTO类型</typeparam>
    public class YunQueryListResponseDTO<T> : QueryListResponseDTO<T>
    {
        /// <summary>
        /// 列表数据
        /// </summary>
        new public List<object> data { get; set; }

        public YunQueryListResponseDTO()
        {
            // The base constructor runs first and still sets its own List<T> data. That list stays
            // reachable through a QueryListResponseDTO<T> reference, while this one is seen
            // through the derived type.
            data = new List<object>();
        }
    }
}
