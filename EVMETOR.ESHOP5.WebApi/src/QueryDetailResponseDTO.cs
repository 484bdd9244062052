/*
 * A response envelope that adds a typed detail list to the common response fields of
 * BaseResponseDTO.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 一般明细查询响应
    /// </summary>
    /// <typeparam name="TDetailDTO">明细DTO类型</typeparam>
    public class QueryDetailResponseDTO<TDetailDTO> : BaseResponseDTO
    {
        public QueryDetailResponseDTO()
        {
            // Starting with an empty list lets callers Add without a null check. A response with
            // no details then carries an empty list instead of null.
            details = new List<TDetailDTO>();
        }
        /// <summary>
        /// 明细
        /// </summary>
        public List<TDetailDTO> details { get; set; }
    }
}
