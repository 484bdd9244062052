/*
 * Appends price, amount, profit and rate columns to an ABC report grid's column list after the
 * base class has processed it. Six column definitions are built up front, each copying the first
 * column's flag so it belongs to the same grid. The operator's price rights then decide which of
 * them are appended. With the All right, all six are appended and the method returns; otherwise
 * three separate rights each add their own subset, so an operator holding several rights gets the
 * union of those subsets.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Adds the price, amount, profit and rate columns to the warehouse ABC grids according to the
    /// operator's price rights.
    /// </summary>
    public class RptABCSaleWhSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs first, so the columns appended below are not passed through
            // it.
            base.DealColumnsWithOperRights(operId, cols);
            string strTitle = "毛利占比";
            // This assumes the base call left at least one column in the list, since the first
            // column's flag names the grid; an empty list throws here.
            if (cols[0].flag=="RptABCSaleWhSummaryAmt")
            {
                // Only the grid with this flag gets the amount-share title for its rate column;
                // all other grids say profit share.
                strTitle = "金额占比";
            }
            // The orderIndex values of the six new columns are 6, 7, 9, 10, 11 and 12; index 8 is
            // not used by any of them.
            var colPrice = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            var colSalePrice = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            var colSaleAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            var colProfitAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "销售毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // Only this column's title varies with the grid flag; all the other titles are fixed.
            var colAmtRate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "amt_rate",
                title = strTitle,
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            var colAllAmtRate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "all_amt_rate",
                title = "累计占比",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            // A new service instance is created on every call, and the price rights are read again
            // each time rather than cached.
            var grantService = new OperGrantService();
            List<PriceGrantType> priceRightsLimit = grantService.GetPriceRights(operId);
            //如果具有成本权限和销售权限（高级权限） 增加 进价、零售价、销售金额、销售毛利、占比、累计占比
            if (priceRightsLimit.Contains(PriceGrantType.All))
            {
                // All six columns are appended in orderIndex order.
                cols.Add(colPrice);
                cols.Add(colSalePrice);
                cols.Add(colSaleAmt);
                cols.Add(colProfitAmt);
                cols.Add(colAmtRate);
                cols.Add(colAllAmtRate);
                // Returning here keeps the checks below from adding the same column objects a
                // second time when the list holds other rights besides All.
                return;
            }//如果具有成本权限 增加 进价
            else if (priceRightsLimit.Contains(PriceGrantType.NatPriceSellRights))
            {
                // Reached only when All is absent, and checked independently of the two rights
                // below.
                cols.Add(colPrice);
            }
            //如果具有销售权限 增加 零售价、销售金额、占比、累计占比
            if (priceRightsLimit.Contains(PriceGrantType.NatPriceProfitRights))
            {
                // For example, an operator holding NatPriceSellRights and NatPriceProfitRights but
                // not All ends up with price, sale_price, sale_amt, amt_rate and all_amt_rate, and
                // no profit_amt.
                cols.Add(colSalePrice);
                cols.Add(colSaleAmt);
                cols.Add(colAmtRate);
                cols.Add(colAllAmtRate);
            }//如果具有毛利权限 增加 销售毛利
            // The profit column depends only on the profit right, so an operator can see profit
            // without seeing sales amounts.
            if (priceRightsLimit.Contains(PriceGrantType.NatSellPriceProfitRights))
            {
                // If none of the four rights is in the list, no column is appended and the grid
                // keeps only what the base call left.
                cols.Add(colProfitAmt);
            }
        }
    }
}
