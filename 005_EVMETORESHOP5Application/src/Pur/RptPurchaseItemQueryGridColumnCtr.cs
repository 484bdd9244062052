using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Column control for the purchase item grids. The optional flag records which grid the
    /// instance is for.
    /// </summary>
    public class RptPurchaseItemQueryGridColumnCtr : IGridColumnCtrl
    {
        private string gridFlag;
        private ISysSettingService _sysSetSrv;

        public RptPurchaseItemQueryGridColumnCtr()
        {
            _sysSetSrv = new SysSettingService();
        }

        public RptPurchaseItemQueryGridColumnCtr(string gridFlag):this()
        {
            this.gridFlag = gridFlag;
        }
    }
}
