/*
 * Adjusts a grid's column list to what an operator may see of price data. It gets the operator's
 * price rights from OperGrantService. It then removes the pos_amt and wm_amt columns from the
 * caller's list in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Linq;
using System;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public class RptNewItemSaleQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;
        public RptNewItemSaleQueryGridColumnCtrl()
        { }

        public RptNewItemSaleQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// Changes cols itself and returns nothing, so the caller sees the removals in the same
        /// list.
        /// </summary>
        public void DealColumnsWithOperRights(string operId,List<t_sys_grid_column_setting> cols)
        {
            OperGrantService operGrantService = new OperGrantService();
            var pers = operGrantService.GetPriceRights(operId);

            // Holding Pos_Wm_Sale_Amt keeps every column, whatever other rights are held.
            if (pers.Contains(PriceGrantType.Pos_Wm_Sale_Amt))
                return;

            if (!pers.Contains(PriceGrantType.StockAmt))
            {
                // Exists is checked first because First throws when nothing matches. Only the
                // first column with each field name is removed.
                if (cols.Exists(c=>c.field== "pos_amt"))
                    cols.Remove(cols.First(item => item.field.Equals("pos_amt")));

                if (cols.Exists(c => c.field == "wm_amt"))
                    cols.Remove(cols.First(item => item.field.Equals("wm_amt")));
            }
        }
    }
}
