using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;

using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 采购互转单据控制器
    /// </summary>
    /// <typeparam name="TMasterDTO"></typeparam>
    /// <typeparam name="TDetailDTO"></typeparam>
    /// <typeparam name="TOrderDTO"></typeparam>
    /// <typeparam name="TMaster"></typeparam>
    /// <typeparam name="TDetail"></typeparam>
    public abstract class PFBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseBusinessController<TMasterDTO, TDetailDTO, TOrderDTO, PFItemDTO, BaseBarcodeQtyDTO, TMaster, BaseBusinessDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()

        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="busAS"></param>
        public PFBusinessController(PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> busAS) : base(busAS)
        {

        }

        /// <summary>
        /// 采购业务服务对象
        /// </summary>
        protected PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> PFBusAS { get { return (PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>)BaseAS; } }



    }
}
