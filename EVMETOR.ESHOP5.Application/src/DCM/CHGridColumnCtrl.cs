/*
 * Grid column control for stock-count screens. It reads the item batch setting through a system
 * setting service and leaves per-operator column handling as an empty method.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class CHGridColumnCtrl : IGridColumnCtrl
    {
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// Protected accessor that lets derived controls reach the same service instance.
        /// </summary>
        protected ISysSettingService SysSettingSrv
        {
            get { return _sysSetSrv; }
        }

        /// <summary>
        /// 出入库批次 0商品款号 1商品编号
        /// </summary>
        public string ItemBatch
        {
            get
            {
                // Queried on every access, with no caching, so a changed setting shows on the next
                // read; "0" is passed as the default value.
                return SysSettingSrv.GetSystemValByVarId("item_batch", "0");
            }
        }

        #region IGridControl 成员

        /// <summary>
        /// 根据列表中对应列的数据和操作员的查询权限，对栏位设置进行特殊化设置
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {

        }

        #endregion
    }
}
