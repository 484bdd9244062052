/*
 * Response types for batch sheet operations. The print response carries master, detail and footer
 * lists, which the constructor creates empty so callers can append to them at once. The stop
 * response adds nothing to the base fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Web;

namespace EVMETOR.ESHOP5.WebApi
{
    public class BatchPrintResponseDTO<TMasterDTO, TDetailDTO> : BaseResponseDTO where TMasterDTO:BaseSheetMasterDTO where TDetailDTO:BaseSheetDetailDTO
    {
        public BatchPrintResponseDTO()
        {
            masters = new List<TMasterDTO>();
            details = new List<TDetailDTO>();
            footers = new List<TDetailDTO>();
        }

        /// <summary>
        /// 用于批量进货单验货，完善明细列表
        /// </summary>
        public List<TMasterDTO> masters { get; set; }

        /// <summary>
        /// 用于批量进货单验货，完善明细列表
        /// </summary>
        public List<TDetailDTO> details { get; set; }

        /// <summary>
        /// 供应商批量打印专用
        /// </summary>
        public List<TDetailDTO> footers { get; set; }
    }

    public class BatchStopResponseDTO : BaseResponseDTO
    {
    }
}
