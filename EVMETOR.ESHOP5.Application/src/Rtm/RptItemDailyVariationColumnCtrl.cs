/*
 * Decides which money-related columns of the RptItemDailyVariation grid an operator may see, by
 * reading the operator's price rights and appending the matching column definitions to the
 * caller's list. Sixteen column settings are built up front, each with the same flag, width 80 and
 * right alignment, and then added in groups. An operator holding PriceRightMember gets all of
 * them; otherwise each of four separate rights unlocks its own group. The method only appends to
 * cols and never removes, replaces or checks entries already there, so whatever the list held
 * before the call stays in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Plugs into the grid column handling through IGridColumnCtrl; the class has no fields, so
    /// each call works only from its arguments and a fresh OperGrantService.
    /// </summary>
    public class RptItemDailyVariationColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place and nothing is returned. With none of the five rights checked
        /// below, the list comes back as it went in; with PriceRightMember it grows by exactly
        /// sixteen entries.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every column here carries operId "" and this report's flag, so none is tied to one
            // operator. sortable, checkbox and hidden are the strings "0" and "1", not booleans.
            var col_sale_price = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };
            // Shares orderIndex 23 with col_sale_price. orderIndex values in this method are not
            // unique: stock_amt and stock_cost_amt share 8, and cost_price and pi_amt share 11.
            var col_pos_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "pos_amt",
                title = "零售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };
            // Totals use the "amount" formatter and unit prices use "price", though col_stock_amt
            // and col_stock_cost_amt below also use "price".
            var col_pos_ret_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "pos_ret_amt",
                title = "零售退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };
            // This is the only column in this report created with hidden "1", so it is still added
            // when the right grants it, but with that flag set.
            var col_pos_send_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "pos_send_amt",
                title = "零售赠送金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "1",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };
            // sale_cost_amt, gross_profit and gross_profit_rate (orderIndex 34 to 36) are granted
            // with the retail group, not with the purchase-price right. An operator holding only
            // PriceRightInPrice never gets them.
            var col_sale_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "sale_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };
            var col_gross_profit = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "gross_profit",
                title = "毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = ""
            };
            // This is the only column here that uses the "get_percent" formatter.
            var col_gross_profit_rate = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "gross_profit_rate",
                title = "毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "get_percent",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""
            };

            // stock_amt belongs to the retail group, while stock_cost_amt, next, belongs to the
            // purchase-price group, even though both sit at orderIndex 8.
            var col_stock_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "stock_amt",
                title = "库存零售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            var col_stock_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "stock_cost_amt",
                title = "库存成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // cost_price, pi_amt, ro_amt and stock_cost_amt together form the group opened by
            // PriceRightInPrice.
            var col_cost_price = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "cost_price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            var col_pi_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "pi_amt",
                title = "采购金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            var col_ro_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "ro_amt",
                title = "采购退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // so_amt and ri_amt are the pair opened by PriceRightWhole.
            var col_so_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "so_amt",
                title = "批发销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            var col_ri_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "ri_amt",
                title = "批发退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            // di_amt and do_amt are the pair opened by PriceRightStockAllocation.
            var col_di_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "di_amt",
                title = "调拨入库金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            var col_do_amt = new t_sys_grid_column_setting
            {
                flag = "RptItemDailyVariation",
                field = "do_amt",
                title = "调拨出库金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            // A new service instance is created on each call, and no instance is kept between
            // calls.
            var operGrantService = new OperGrantService();
            // Every add below depends on this list. Each check uses Contains, so the position of a
            // right in the list, or a right listed twice, makes no difference.
            List<PriceGrantType> priceGrantTypes = operGrantService.GetPriceRights(operId);
            // PriceRightMember works as a superset. When it is present, the else branch and its
            // four separate checks are skipped entirely.
            if (priceGrantTypes.Contains(PriceGrantType.PriceRightMember) == true)//零售权限
            {
                // The member branch adds all sixteen columns, placing stock_cost_amt before
                // cost_price. The else branch adds it after the purchase amounts, though the
                // orderIndex values are the same either way.
                cols.Add(col_sale_price);//零售价
                cols.Add(col_pos_amt);//零售金额
                cols.Add(col_pos_ret_amt);//零售退货金额
                cols.Add(col_pos_send_amt);//零售赠送金额
                cols.Add(col_sale_cost_amt);//销售成本
                cols.Add(col_gross_profit);//毛利
                cols.Add(col_gross_profit_rate);//毛利率
                cols.Add(col_stock_amt);//库存零售金额

                cols.Add(col_stock_cost_amt);//库存成本金额
                cols.Add(col_cost_price);//进价
                cols.Add(col_pi_amt);//采购金额
                cols.Add(col_ro_amt);//采购退货金额
                cols.Add(col_so_amt);//批发销售金额
                cols.Add(col_ri_amt);//批发退货金额
                cols.Add(col_di_amt);//调拨入库金额
                cols.Add(col_do_amt);//调拨出库金额
            }
            else
            {
                // The four checks are independent ifs, not else-ifs, so rights combine. An
                // operator with PriceRightSale and PriceRightWhole gets 8 + 2 = 10 columns, and
                // one with all four gets the same 16 columns as a member.
                if (priceGrantTypes.Contains(PriceGrantType.PriceRightSale) == true)//零售权限
                {
                    cols.Add(col_sale_price);//零售价
                    cols.Add(col_pos_amt);//零售金额
                    cols.Add(col_pos_ret_amt);//零售退货金额
                    cols.Add(col_pos_send_amt);//零售赠送金额
                    cols.Add(col_sale_cost_amt);//销售成本
                    cols.Add(col_gross_profit);//毛利
                    cols.Add(col_gross_profit_rate);//毛利率
                    cols.Add(col_stock_amt);//库存零售金额
                }
                // Grants the four-column purchase-price group, with col_stock_cost_amt added last.
                if (priceGrantTypes.Contains(PriceGrantType.PriceRightInPrice) == true)//采购进价权限
                {
                    cols.Add(col_cost_price);//进价
                    cols.Add(col_pi_amt);//采购金额
                    cols.Add(col_ro_amt);//采购退货金额
                    cols.Add(col_stock_cost_amt);//库存成本金额
                }
                if (priceGrantTypes.Contains(PriceGrantType.PriceRightWhole) == true)//批发权限
                {
                    cols.Add(col_so_amt);//批发销售金额
                    cols.Add(col_ri_amt);//批发退货金额
                }
                if (priceGrantTypes.Contains(PriceGrantType.PriceRightStockAllocation) == true)//总部出入库
                {
                    cols.Add(col_di_amt);//调拨入库金额
                    cols.Add(col_do_amt);//调拨出库金额
                }
            }

        }

    }
}
