/*
 * Abstract generic base for purchase report services that adds a per-instance grant service and an
 * overridable branch check on top of the shared report service.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Pur;



namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class BasePurchaseReportAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO,new()
    {
        IOperGrantService _grantSrv;
        public BasePurchaseReportAppService()
        {
            // Each instance builds its own OperGrantService rather than receiving one.
            this._grantSrv = new OperGrantService();
        }

        protected virtual bool IsJiaMengBranch(string branch_no)
        {
            // By default every branch_no, null included, yields false until a subclass overrides
            // this.
            return false;
        }
    }
}
