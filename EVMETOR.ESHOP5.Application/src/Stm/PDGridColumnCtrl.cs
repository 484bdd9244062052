/*
 * Adds the price-related columns to one operator's grid column list after the base class has
 * handled that list. It builds seven column settings, four on cost price and three on sale price.
 * It picks which of them to append from two inputs: whether the system setting for price data
 * authorization is on, and which price rights GetPriceRights returns for the operator. The
 * caller's list is changed in place and nothing is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class PDGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place. The base handling runs first, so the seven price columns appended
        /// below never pass through it. The setting objects are created anew on each call, so no
        /// column state is shared between calls or operators.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            var service = new OperGrantService();
            var setService = new SysSettingService();
            var rights = service.GetPriceRights(operId);
            // All seven columns share flag PDGrid, width 120, right alignment and an empty operId.
            // Their orderIndex values 11 to 17 fix their position regardless of the order in which
            // they are added to the list.
            var in_price = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "in_price",
                title = "原库存成本价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            var stock_amt = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "stock_amt",
                title = "原库存金额(成本价)",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            var check_amt = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "check_amt",
                title = "盘点金额(成本价)",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            var in_amount = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "in_amount",
                title = "盈亏金额(成本价)",
                width = 120,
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
            // Unlike sale_amount, this column and check_sale_amt are set with hidden "1", so they
            // are flagged hidden even when the operator's rights add them.
            var stock_sale_amt = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "stock_sale_amt",
                title = "原库存金额(售价)",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            var check_sale_amt = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "check_sale_amt",
                title = "盘点金额(售价)",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            var sale_amount = new t_sys_grid_column_setting
            {
                flag = "PDGrid",
                field = "sale_amount",
                title = "盈亏金额(售价)",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            // With the setting off, rights are not consulted and every price column is added. With
            // it on, holding the All right gives the same result.
            if (!setService.UsePriceDataAuthorization() || rights.Contains(PriceGrantType.All))
            {
                cols.Add(in_price);
                cols.Add(stock_amt);
                cols.Add(check_amt);
                cols.Add(in_amount);
                cols.Add(sale_amount);
                cols.Add(stock_sale_amt);
                cols.Add(check_sale_amt);

            }
            else
            {
                // Cost and sale rights are tested separately, so either group, both or neither can
                // be added. For example, an operator with only SalePrice gets sale_amount,
                // stock_sale_amt and check_sale_amt, and one with no price right gets none of the
                // seven.
                if (rights.Contains(PriceGrantType.CostPrice))
                {
                    cols.Add(in_price);
                    cols.Add(stock_amt);
                    cols.Add(check_amt);
                    cols.Add(in_amount);
                }

                // The sale group is added after the cost group, so with both rights the list order
                // matches the unrestricted branch.
                if (rights.Contains(PriceGrantType.SalePrice))
                {
                    cols.Add(sale_amount);
                    cols.Add(stock_sale_amt);
                    cols.Add(check_sale_amt);
                }
            }
        }
    }
}
