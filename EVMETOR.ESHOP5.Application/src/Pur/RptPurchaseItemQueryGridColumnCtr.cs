/*
 * Removes price-related columns from a purchase item grid's column list, in place, according to
 * the operator's price rights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Column control for the purchase item grids. The optional flag records which grid the
    /// instance is for.
    /// </summary>
    public class RptPurchaseItemQueryGridColumnCtr : IGridColumnCtrl
    {
        /// <summary>
        /// Set only by the one-argument constructor and null when the parameterless one is used.
        /// </summary>
        private string gridFlag;
        private ISysSettingService _sysSetSrv;

        public RptPurchaseItemQueryGridColumnCtr()
        {
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the settings service exists before the flag
        /// is stored.
        /// </summary>
        public RptPurchaseItemQueryGridColumnCtr(string gridFlag):this()
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// 进货商品汇总各视图的金额列按操作员的价格权限显示：没有进价权限时去掉进货、退货、小计、税额与进销差额，
        /// 没有售价权限时去掉售价、销售金额与进销差额
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            List<PriceGrantType> priceRights = new OperGrantService().GetPriceRights(operId);
            // With both cost and sale rights, the list is returned untouched.
            if (priceRights.Contains(PriceGrantType.BothCostAndSale))
            {
                return;
            }
            var hidden = new List<string>();
            if (!priceRights.Contains(PriceGrantType.CostPriceOnly))
            {
                // plus_amt is in both sets, so an operator with neither right gets it added twice,
                // which Contains treats the same as once.
                hidden.AddRange(new[] { "pi_amt", "return_amt", "sub_amt", "sub_amt_tax", "sub_amt_notax", "plus_amt" });
            }
            if (!priceRights.Contains(PriceGrantType.SalePriceOnly))
            {
                hidden.AddRange(new[] { "sale_price", "sale_amt", "plus_amt" });
            }
            // Only the columns whose field is in the hidden set are dropped; names absent from
            // cols are ignored.
            cols.RemoveAll(c => hidden.Contains(c.field));
        }
    }
}
