/*
 * Adds price columns to the grid column list of the price change difference report, but only those
 * the operator is allowed to see. The base class handles the list first. Then 15 column settings
 * are built, in five groups of three: old value, new value and difference, for the old_/new_/diff
 * fields of price, saleprice, baseprice, vipprice and schemeprice. The operator's price rights are
 * looked up once. The AllPrice right adds every group; otherwise each individually granted right
 * adds its own group.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 进售价变更差异表
    /// </summary>
    public class RptPriceChangeDiffQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Works by appending to the caller's list in place rather than returning a new one. The
        /// same operId drives both the base handling and the price-right lookup.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs before any price column is appended, so the price columns always
            // land after whatever the base call leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            // Used only once, for the GetPriceRights call further down.
            var sv = new OperGrantService();
            // This setting is the template for all 15 price columns. They share the flag
            // "RptPriceChangeDiffQuery", width 86, right-aligned cells with centred headers, the
            // "price" formatter, hidden "0" and isPrint "1". Only field, title and orderIndex
            // differ. orderIndex starts at 8 here and rises by one per column, through 22.
            var oldPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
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
                orderIndex = 8,
                operId = ""
            };

            // New purchase price, orderIndex 9. It sits between the old value and the difference.
            var newPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "new_price",
                title = "新进价",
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
                orderIndex = 9,
                operId = ""
            };

            // The field name diffprice is only a key into the row data. This class sets how the
            // value is displayed, not how it is computed.
            var diffPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "diffprice",
                title = "进价差额",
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

            // The sale price group takes orderIndex 11–13, right after the purchase group's 8–10.
            var oldSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "old_saleprice",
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
                orderIndex = 11,
                operId = ""
            };

            // New sale price, orderIndex 12.
            var newSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "new_saleprice",
                title = "新售价",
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

            // Sale price difference, orderIndex 13, read from the row field diffsaleprice.
            var diffSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "diffsaleprice",
                title = "售价差额",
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
                orderIndex = 13,
                operId = ""
            };

            // The wholesale group takes orderIndex 14–16, which places it ahead of the member
            // group (17–19) in index order.
            var oldBasePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "old_baseprice",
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
                orderIndex = 14,
                operId = ""
            };

            // New wholesale price, orderIndex 15.
            var newBasePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "new_baseprice",
                title = "新批发价",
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
                orderIndex = 15,
                operId = ""
            };

            // Wholesale difference, orderIndex 16, read from diffbaseprice.
            var diffBasePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "diffbaseprice",
                title = "批发价差额",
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

            // The member price group takes orderIndex 17–19.
            var oldVipPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "old_vipprice",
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
                orderIndex = 17,
                operId = ""
            };

            // New member price, orderIndex 18.
            var newVipPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "new_vipprice",
                title = "新会员价",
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

            // Member price difference, orderIndex 19, read from diffvipprice.
            var diffVipPrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "diffvipprice",
                title = "会员价差额",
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
                orderIndex = 19,
                operId = ""
            };

            // The distribution price group takes orderIndex 20–22. It is the last group, so 22 is
            // the highest index this method assigns.
            var oldSchemePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "old_schemeprice",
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
                orderIndex = 20,
                operId = ""
            };

            // New distribution price, orderIndex 21.
            var newSchemePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "new_schemeprice",
                title = "新配送价",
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
                orderIndex = 21,
                operId = ""
            };

            // Distribution price difference, orderIndex 22, read from diffschemeprice.
            var diffSchemePrice = new t_sys_grid_column_setting()
            {
                flag = "RptPriceChangeDiffQuery",
                field = "diffschemeprice",
                title = "配送价差额",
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

            // The rights are fetched once, and every decision below is only a membership test on
            // this result.
            var rights = sv.GetPriceRights(operId);
            // When AllPrice is present, the else branch never runs. A column therefore cannot be
            // added twice, even if the individual rights are also granted. All 15 columns are
            // appended, with contiguous orderIndex 8–22.
            if (rights.Contains(PriceGrantType.AllPrice))
            {
                cols.Add(oldPrice);
                cols.Add(newPrice);
                cols.Add(diffPrice);
                cols.Add(oldSalePrice);
                cols.Add(newSalePrice);
                cols.Add(diffSalePrice);
                cols.Add(oldBasePrice);
                cols.Add(newBasePrice);
                cols.Add(diffBasePrice);
                cols.Add(oldVipPrice);
                cols.Add(newVipPrice);
                cols.Add(diffVipPrice);
                cols.Add(oldSchemePrice);
                cols.Add(newSchemePrice);
                cols.Add(diffSchemePrice);
            }
            else
            {
                // Each individual right is tested on its own. For example, JinPrice plus SalePrice
                // adds 6 columns (orderIndex 8–13). With none of the rights, no price column is
                // added at all.
                if (rights.Contains(PriceGrantType.JinPrice))
                {
                    cols.Add(oldPrice);
                    cols.Add(newPrice);
                    cols.Add(diffPrice);
                }
                if (rights.Contains(PriceGrantType.SalePrice))
                {
                    cols.Add(oldSalePrice);
                    cols.Add(newSalePrice);
                    cols.Add(diffSalePrice);
                }
                // Member columns are appended before wholesale columns here, the reverse of their
                // orderIndex values. With both VipPrice and BasePrice, diffVipPrice (19) precedes
                // oldBasePrice (14) in the list.
                if (rights.Contains(PriceGrantType.VipPrice))
                {
                    cols.Add(oldVipPrice);
                    cols.Add(newVipPrice);
                    cols.Add(diffVipPrice);
                }
                // Wholesale group (orderIndex 14–16), added only for BasePrice.
                if (rights.Contains(PriceGrantType.BasePrice))
                {
                    cols.Add(oldBasePrice);
                    cols.Add(newBasePrice);
                    cols.Add(diffBasePrice);
                }
                // The distribution group is appended last, matching its highest orderIndex values
                // of 20–22.
                if (rights.Contains(PriceGrantType.SchemePrice))
                {
                    cols.Add(oldSchemePrice);
                    cols.Add(newSchemePrice);
                    cols.Add(diffSchemePrice);
                }
            }
        }
    }
}
