/*
 * Strips price-related columns from a grid's column list according to the operator's price rights,
 * editing the caller's list in place. Rights are fetched once per call from OperGrantService.
 * Holding the All right skips every check; otherwise each price field is dropped when its matching
 * right is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ItemListGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService operGrantServ = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantServ.GetPriceRights(operId);
            // With All present nothing is removed, even if the list holds every price column.
            if (priceRights.Contains(PriceGrantType.All)) { return; }
            //进货价
            if (!priceRights.Contains(PriceGrantType.Purchase))//无进货价权限
            {
                if (cols.Exists(c => c.field == "price"))
                {
                    // Exists guards First, which would throw if no column matched. Only the first
                    // column with this field is removed, so a duplicate entry would stay in the
                    // list.
                    cols.Remove(cols.First(item => item.field.Equals("price")));
                }
            }
            //批发价
            if (!priceRights.Contains(PriceGrantType.Base))//无批发价权限
            {
                if (cols.Exists(c => c.field == "base_price"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("base_price")));
                }
            }
            //配送价
            if (!priceRights.Contains(PriceGrantType.Scheme))//无配送价权限
            {
                if (cols.Exists(c => c.field == "scheme_price"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("scheme_price")));
                }
            }
            //售价
            if (!priceRights.Contains(PriceGrantType.Retail))//无售价权限
            {
                if (cols.Exists(c => c.field == "sale_price"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("sale_price")));
                }
            }
            //会员价
            if (!priceRights.Contains(PriceGrantType.VIP))//无会员价权限
            {
                if (cols.Exists(c => c.field == "vip_price"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("vip_price")));
                }
            }
            //毛利率
            if (!priceRights.Contains(PriceGrantType.Purchase))//无进货价权限
            {
                // The gross-margin column follows the Purchase right rather than a right of its
                // own, so an operator without purchase-price rights loses both price and avg_rate.
                if (cols.Exists(c => c.field == "avg_rate"))
                {
                    cols.Remove(cols.First(item => item.field.Equals("avg_rate")));
                }
            }
        }
    }
}
