/*
 * A response envelope that adds a typed order list to the BaseResponseDTO fields.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 一般订单查询响应
    /// </summary>
    /// <typeparam name="TOrderDTO"></typeparam>
    public class QueryOrderResponseDTO<TOrderDTO> : BaseResponseDTO
    {
        public QueryOrderResponseDTO()
        {
            // An empty list by default, so a response with no orders never exposes null here.
            orders = new List<TOrderDTO>();
        }
        /// <summary>
        /// 订单
        /// </summary>
        public List<TOrderDTO> orders { get; set; }
    }
}
