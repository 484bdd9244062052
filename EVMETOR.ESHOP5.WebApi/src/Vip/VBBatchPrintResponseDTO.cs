using System.Collections.Generic;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// Response Chứng từ khi in theo lô, trả về danh sách master + details
    /// </summary>
    public class VBBatchPrintResponseDTO<VBMasterDTO, VBDetailDTO> : BaseResponseDTO
    {
        /// <summary>
        /// Response Chứng từ khi in theo lô, trả về danh sách master + details
        /// </summary>
        public VBBatchPrintResponseDTO()
        {
            // The lists start empty so callers can add without null checks, though the public
            // setters still allow null.
            this.masters = new List<VBMasterDTO>();
            this.details = new List<VBDetailDTO>();
            this.footers = new List<VBDetailDTO>();
        }

        public List<VBMasterDTO> masters { get; set; }

        public List<VBDetailDTO> details { get; set; }

        /// <summary>
        /// Footers reuse the detail type parameter, so footer lines and detail lines always share
        /// one element type.
        /// </summary>
        public List<VBDetailDTO> footers { get; set; }


    }

}
