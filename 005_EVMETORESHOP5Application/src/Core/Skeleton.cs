using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    public class BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseGridAppService
        where TMasterDTO : BaseSheetMasterDTO where TDetailDTO : BaseSheetDetailDTO where TMaster : BaseSheetMaster, new() where TDetail : BaseSheetDetail { }
    public class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> : BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO where TDetailDTO : BaseBusinessDetailDTO, new() where TItemDTO : BaseItemDTO where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new() where TDetail : BaseBusinessDetail { }
    public class BaseFSBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail> : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO where TDetailDTO : BaseFSBusinessDetailDTO, new() where TItemDTO : BaseItemDTO where TBarcodeDTO : BaseBarcodeQtyDTO
        where TMaster : BaseBusinessMaster, new() where TDetail : BaseBusinessDetail { }

    public class InnerItemInfo { }
    public class DistinctInnerItemInfo { }
    public class InnerItemInfoComparer { }
}
