/*
 * Adds price-related columns to the IOGrid column list, depending on the operator's price rights.
 * After the base handling runs, four column settings are built in memory: price, sub_amt,
 * sale_price and sale_total. The operator's price rights are then read from OperGrantService, and
 * the matching settings are appended to the same cols list the caller passed in. Nothing is
 * returned, so the caller sees the result only through the changed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class IOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the columns added below come after whatever it
            // leaves in cols. A null cols would throw at the first cols.Add.
            base.DealColumnsWithOperRights(operId, cols);
            // A new service instance is created on each call, and nothing is kept between calls.
            Domain.Admin.Implement.OperGrantService srv = new Domain.Admin.Implement.OperGrantService();

            // All four settings share flag "IOGrid", right alignment with centered headers, hidden
            // "0", isPrint "1" and an empty operId. Their orderIndex values are 10, 11, 13 and 14,
            // but their position in cols comes only from the order of the Add calls below.
            t_sys_grid_column_setting colInPrice = new t_sys_grid_column_setting()
            {
                flag = "IOGrid",
                field = "price",
                title = "成本价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting colSubAmt = new t_sys_grid_column_setting()
            {
                flag = "IOGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = "IOGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting colSaleTotal = new t_sys_grid_column_setting()
            {
                flag = "IOGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            // Only Contains is used on priceRights, so the rights it holds alone decide which
            // pairs of columns appear.
            var priceRights = srv.GetPriceRights(operId);
            // ShowAll adds all four columns and skips the else branch. Because of that, no column
            // is added twice, even when the two narrower rights are also granted.
            if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.ShowAll))
            {
                cols.Add(colInPrice);
                cols.Add(colSubAmt);
                cols.Add(colSalePrice);
                cols.Add(colSaleTotal);
            }
            else
            {
                // Without ShowAll the two rights act separately. ShowInPriceAndSubAmt alone adds
                // price and sub_amt, and ShowSalePriceAndSaleTotal alone adds sale_price and
                // sale_total. Both together add all four in the same order as ShowAll, and with
                // neither right none of these columns is added.
                if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.ShowInPriceAndSubAmt))
                {
                    cols.Add(colInPrice);
                    cols.Add(colSubAmt);
                }
                if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.ShowSalePriceAndSaleTotal))
                {
                    cols.Add(colSalePrice);
                    cols.Add(colSaleTotal);
                }
            }
        }
    }
}
