using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Authorization.Query;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public class RptNewItemSaleQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;

        public RptNewItemSaleQueryGridColumnCtrl()
        {
        }

        public RptNewItemSaleQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }
        /// <summary>
        /// Changes cols in place. An operator whose rights include None keeps every column, because
        /// the method returns before any check. Without the SaleAmt right, pos_amt and wm_amt are
        /// each removed once if present.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var operGrantSrv = new OperGrantService();
            var operRights = operGrantSrv.GetPriceRights(operId);

            if (operRights.Contains(PriceGrantType.None))
            {
                return;
            }

            if (!operRights.Contains(PriceGrantType.SaleAmt))
            {
                if (cols.Exists(c => c.field == "pos_amt"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("pos_amt")));
                }
                if (cols.Exists(c => c.field == "wm_amt"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("wm_amt")));
                }
            }
        }
    }
}
