/*
 * Removes price columns from a grid's column list according to the price rights that
 * OperGrantService reports for an operator. The list passed in is edited in place, and nothing is
 * returned.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public class RptNewItemQueryGridColumnCtrl : IGridColumnCtrl
    {
        private string gridFlag;

        public RptNewItemQueryGridColumnCtrl()
        {
        }

        public RptNewItemQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService grantService = new OperGrantService();
            List<PriceGrantType> priceList = grantService.GetPriceRights(operId);
            // When the rights include 不授权, the method returns at once and leaves every column in
            // place.
            if (priceList.Contains(PriceGrantType.不授权))
            {
                return;
            }
            // Each missing right removes the first column whose field matches: 经营进价 for in_price,
            // 正常售价 for sale_price and 会员价 for vip_price. A list without that field is left
            // unchanged.
            if (!priceList.Contains(PriceGrantType.经营进价))
            {
                if (cols.Exists(c => c.field == "in_price"))
                {
                    cols.Remove(cols.Where(item => item.field.Equals("in_price")).First());
                }
            }
            if (!priceList.Contains(PriceGrantType.正常售价))
            {
                if (cols.Exists(c => c.field == "sale_price"))
                {
                    cols.Remove(cols.Where(item => item.field.Equals("sale_price")).First());
                }
            }
            if (!priceList.Contains(PriceGrantType.会员价))
            {
                if (cols.Exists(c => c.field == "vip_price"))
                {
                    cols.Remove(cols.Where(item => item.field.Equals("vip_price")).First());
                }
            }
        }

    }
}
