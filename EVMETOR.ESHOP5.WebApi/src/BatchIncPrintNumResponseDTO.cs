/*
 * A response type that adds a list of master records of any type to the base response fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi
{
    public class BatchIncPrintNumResponseDTO<TMasterDTO> : BaseResponseDTO
    {
        /// <summary>
        /// 用于批量进货单验货，完善明细列表
        /// </summary>
        public List<TMasterDTO> masters { get; set; }
    }
}
