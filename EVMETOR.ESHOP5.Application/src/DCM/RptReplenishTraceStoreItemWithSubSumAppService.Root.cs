using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceStoreItemWithSubSumAppService : BaseGroupReportAppService<RptReplenishTraceStoreBranchItemDTO>
    {
        /// <summary>
        /// 超级管理员(1001)不受门店权限限制
        /// </summary>
        private bool isRoot(string operId)
        {
            return operId == GlobalVar.AdminId;
        }
    }
}
