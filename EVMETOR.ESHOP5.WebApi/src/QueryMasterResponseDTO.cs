using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 一般主单查询响应
    /// </summary>
    /// <typeparam name="TMasterDTO">主单DTO类型</typeparam>
    public class QueryMasterResponseDTO<TMasterDTO> : BaseResponseDTO
    {
        /// <summary>
        /// 主单
        /// </summary>
        public TMasterDTO master { get; set; }
    }
}
