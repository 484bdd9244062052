/*
 * Extends the base column handling for the RptCustBadSale grid with settings that depend on price
 * rights. After the base class processes the list, six settings are built for the price and amount
 * fields of RptCustBadSaleDTO. Some of them are then appended to the caller's list, chosen by the
 * price rights OperGrantService returns for the operator. The list is modified in place, so the
 * caller sees the additions once the method returns.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptCustBadSaleGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Returns nothing; its result is the entries appended to cols.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before anything is appended, so the new settings follow whatever the base call
            // leaves in the list. No check is made for an entry with the same field already
            // present.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService os = new OperGrantService();
            // All six settings share the RptCustBadSale flag, width 80, right alignment, the
            // amount formatter and isPrint "1". They differ in field, title and orderIndex: 6 for
            // price, 7 sale_price, 10 sale_amt, 14 last_saleamt, 18 last_pmamt and 28 stock_inamt.
            t_sys_grid_column_setting costPriceCol = new t_sys_grid_column_setting
            {
                flag = "RptCustBadSale",
                field = "price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter="amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };
            // Sale-side setting, appended under HideSale together with sale_amt and last_saleamt.
            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting
            {
                flag = "RptCustBadSale",
                field = "sale_price",
                title = "零售价",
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
                orderIndex = 7,
                operId = "",
            };
            // Sale-side setting.
            t_sys_grid_column_setting saleAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptCustBadSale",
                field = "sale_amt",
                title = "期间销售金额",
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
                operId = "",
            };
            // Sale-side setting.
            t_sys_grid_column_setting lastSaleAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptCustBadSale",
                field = "last_saleamt",
                title = "最近销售金额",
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
                orderIndex = 14,
                operId = "",
            };
            // Purchase-side setting, appended under HidePurchase together with price and
            // stock_inamt.
            t_sys_grid_column_setting lastPmAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptCustBadSale",
                field = "last_pmamt",
                title = "最近进货金额",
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
                orderIndex = 18,
                operId = "",
            };
            // Purchase-side setting.
            t_sys_grid_column_setting stockInAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptCustBadSale",
                field = "stock_inamt",
                title = "库存进价金额",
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
                orderIndex = 28,
                operId = "",
            };
            // The rights are fetched once and tested against three values. A list that holds none
            // of them appends nothing, which leaves cols as the base call left it.
            List<PriceGrantType> rights = os.GetPriceRights(operId);
            // HideAll takes precedence. It appends all six settings and skips the separate checks,
            // so no setting is added twice even when HideSale or HidePurchase is also present.
            if (rights.Contains(PriceGrantType.HideAll))
            {
                cols.Add(costPriceCol);
                cols.Add(saleAmtCol);
                cols.Add(salePriceCol);
                cols.Add(stockInAmtCol);
                cols.Add(lastSaleAmtCol);
                cols.Add(lastPmAmtCol);
            }
            else
            {
                // Sale-side fields: sale_amt, sale_price and last_saleamt.
                if (rights.Contains(PriceGrantType.HideSale))
                {
                    cols.Add(saleAmtCol);
                    cols.Add(salePriceCol);
                    cols.Add(lastSaleAmtCol);
                }
                // Independent of the sale check, so an operator with both rights also gets all six
                // settings. They are appended in a different order than under HideAll: sale fields
                // first, then price, stock_inamt and last_pmamt.
                if (rights.Contains(PriceGrantType.HidePurchase))
                {
                    cols.Add(costPriceCol);
                    cols.Add(stockInAmtCol);
                    cols.Add(lastPmAmtCol);
                }
            }
        }
    }
}
