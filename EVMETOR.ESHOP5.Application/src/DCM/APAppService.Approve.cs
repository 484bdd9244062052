using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 审核用的明细实体(与保存时的明细相同)
        /// </summary>
        protected t_im_sheet_detail CreateApproveDetail(APDetailDTO dto, string operId, string branchNo)
        {
            return CreateDetail(dto.sheet_no, dto);
        }
    }
}
