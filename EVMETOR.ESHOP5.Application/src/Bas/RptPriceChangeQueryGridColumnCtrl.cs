/*
 * Adds price columns to the grid column list of the product price change query, gated by the
 * operator's price rights. After the base class handles the list, 18 column settings are built as
 * old/new pairs for price, price1 to price4 and vip2 to vip5. Their field names match
 * RptPriceChangeQueryDTO properties. The operator's price rights are fetched once. AllPrice adds
 * every pair; otherwise each granted right adds its own pairs, and the VipPrice right brings
 * price2 together with all of the vip2–vip5 pairs.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品变价查询
    /// </summary>
    public class RptPriceChangeQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Works by appending to the caller's list in place. The same operId is passed to the base
        /// handling and to the price-right lookup.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs first, so the price columns are appended after whatever it leaves
            // in cols.
            base.DealColumnsWithOperRights(operId, cols);
            // Used only for the single GetPriceRights call below.
            var sv = new OperGrantService();
            // This setting is the template for all 18 columns. They share the flag
            // "RptPriceChangeQuery", right-aligned cells with centred headers, the "price"
            // formatter, hidden "0" and isPrint "1". Old-value columns are 86 wide. orderIndex
            // starts at 6 and rises by one per column, through 23.
            var oldPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_price",
                title = "原进价",
                width = 86,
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

            // New-value columns are 79 wide, narrower than the 86 used for old values. This holds
            // for every new_ column here.
            var newPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_price",
                title = "新进价",
                width = 79,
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

            // The price1 pair takes orderIndex 8–9. It is added under the SalePrice right.
            var oldPrice1 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_price1",
                title = "原售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            // New price1 value, orderIndex 9.
            var newPrice1 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_price1",
                title = "新售价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            // The price2 pair takes orderIndex 10–11. Below, it is gated by VipPrice together with
            // the vip2–vip5 pairs.
            var oldPrice2 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_price2",
                title = "原会员价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            // New price2 value, orderIndex 11.
            var newPrice2 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_price2",
                title = "新会员价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            // The price3 pair takes orderIndex 12–13, gated by BasePrice.
            var oldPrice3 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_price3",
                title = "原批发价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            // New price3 value, orderIndex 13.
            var newPrice3 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_price3",
                title = "新批发价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // The price4 pair takes orderIndex 14–15, gated by SchemePrice.
            var oldPrice4 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_price4",
                title = "原配送价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };

            // New price4 value, orderIndex 15.
            var newPrice4 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_price4",
                title = "新配送价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            // The vip2–vip5 pairs take orderIndex 16–23 in sequence, and all of them follow the
            // VipPrice right.
            var oldVip2 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_vip2",
                title = "原会员价2",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // New vip2 value, orderIndex 17.
            var newVip2 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_vip2",
                title = "新会员价2",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            // vip3 pair, orderIndex 18–19.
            var oldVip3 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_vip3",
                title = "原会员价3",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // New vip3 value, orderIndex 19.
            var newVip3 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_vip3",
                title = "新会员价3",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };

            // vip4 pair, orderIndex 20–21.
            var oldVip4 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_vip4",
                title = "原会员价4",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };

            // New vip4 value, orderIndex 21.
            var newVip4 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_vip4",
                title = "新会员价4",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // vip5 pair, orderIndex 22–23. It is the last pair, so 23 is the highest index this
            // method assigns.
            var oldVip5 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "old_vip5",
                title = "原会员价5",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };

            // New vip5 value, orderIndex 23.
            var newVip5 = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeQuery",
                field = "new_vip5",
                title = "新会员价5",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };

            // The rights are fetched once, and each branch below only tests membership in them.
            var rights = sv.GetPriceRights(operId);
            // AllPrice skips the else branch entirely, so no column can be added twice. All 18
            // columns are appended, in orderIndex order 6–23.
            if (rights.Contains(PriceGrantType.AllPrice))
            {
                cols.Add(oldPrice);
                cols.Add(newPrice);
                cols.Add(oldPrice1);
                cols.Add(newPrice1);
                cols.Add(oldPrice2);
                cols.Add(newPrice2);
                cols.Add(oldPrice3);
                cols.Add(newPrice3);
                cols.Add(oldPrice4);
                cols.Add(newPrice4);
                cols.Add(oldVip2);
                cols.Add(newVip2);
                cols.Add(oldVip3);
                cols.Add(newVip3);
                cols.Add(oldVip4);
                cols.Add(newVip4);
                cols.Add(oldVip5);
                cols.Add(newVip5);
            }
            else
            {
                // Each right is checked independently. JinPrice alone adds 2 columns (orderIndex
                // 6–7), and no matching right adds none.
                if (rights.Contains(PriceGrantType.JinPrice))
                {
                    cols.Add(oldPrice);
                    cols.Add(newPrice);
                }
                if (rights.Contains(PriceGrantType.SalePrice))
                {
                    cols.Add(oldPrice1);
                    cols.Add(newPrice1);
                }
                // VipPrice adds 10 columns: the price2 pair plus the vip2–vip5 pairs. VipPrice
                // alone yields orderIndex 10, 11 and 16–23, a gap where price3 and price4 would
                // sit.
                if (rights.Contains(PriceGrantType.VipPrice))
                {
                    cols.Add(oldPrice2);
                    cols.Add(newPrice2);
                    cols.Add(oldVip2);
                    cols.Add(newVip2);
                    cols.Add(oldVip3);
                    cols.Add(newVip3);
                    cols.Add(oldVip4);
                    cols.Add(newVip4);
                    cols.Add(oldVip5);
                    cols.Add(newVip5);
                }
                if (rights.Contains(PriceGrantType.BasePrice))
                {
                    // Appended after the vip columns, although their orderIndex 12–13 is lower
                    // than the vip columns' 16–23.
                    cols.Add(oldPrice3);
                    cols.Add(newPrice3);
                }
                if (rights.Contains(PriceGrantType.SchemePrice))
                {
                    // The price4 pair is appended last, with orderIndex 14–15.
                    cols.Add(oldPrice4);
                    cols.Add(newPrice4);
                }
            }
        }
    }
}
