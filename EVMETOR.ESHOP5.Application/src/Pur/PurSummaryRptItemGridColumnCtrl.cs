/*
 * Adds price and amount columns to the PurItemSummaryGrid column list, choosing them by the
 * operator's price rights. DealColumnsWithOperRights builds seven column settings up front. It
 * then asks OperGrantService for the operator's price rights and appends only the columns those
 * rights allow to the caller's list. The list is changed in place: existing columns are neither
 * removed nor reordered. An operator with no matching right gets none of these columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur {
    public class PurSummaryRptItemGridColumnCtrl : IGridColumnCtrl {
        /// <summary>
        /// Fills cols in place. With BothCostAndSale all seven columns are added. Otherwise the
        /// CostPriceOnly and SalePriceOnly checks run independently. An operator holding both
        /// single rights still gets all seven columns, in a different Add order, and one holding
        /// neither gets none. A null cols throws only when something is actually added.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols) {

            // A new service instance is created on every call, so no rights are cached between
            // calls.
            OperGrantService operGrantSrv = new OperGrantService();
            //1.0,3权限时，金额与成本，售价的显示金额限制
            t_sys_grid_column_setting sub_amt = new t_sys_grid_column_setting() {
                flag = "PurItemSummaryGrid",//总表
                field = "sub_amt_tax",//税额
                title = "税额",
                width = 76,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""


            };
            // plus_amt, return_amt, pi_amt and sub_amt1 are shown under the cost right together
            // with sub_amt.
            t_sys_grid_column_setting plus_amt = new t_sys_grid_column_setting() {

                flag = "PurItemSummaryGrid",//总表
                field = "plus_amt",//进销差额
                title = "进销差额",
                width = 79,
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
            // Width 15 * 6 evaluates to 90.
            t_sys_grid_column_setting sale_Amt = new t_sys_grid_column_setting() {
                flag = "PurItemSummaryGrid",
                field = "sale_amt",//销售金额
                title = "销售金额",
                width = 15 * 6,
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
            // Variable and field names do not line up: the variable sub_amt carries field
            // sub_amt_tax, while this sub_amt1 carries field sub_amt.
            t_sys_grid_column_setting sub_amt1 = new t_sys_grid_column_setting() {
                flag = "PurItemSummaryGrid",
                field = "sub_amt",//小计金额
                title = "小计金额",
                width = 87,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""


            };
            // Unlike the other columns here, checkbox is an empty string rather than "0".
            t_sys_grid_column_setting pi_amt = new t_sys_grid_column_setting() {
                flag = "PurItemSummaryGrid",
                field = "pi_amt",//进货金额
                title = "进货金额",
                width = 95,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""


            };
            t_sys_grid_column_setting return_amt = new t_sys_grid_column_setting() {
                flag = "PurItemSummaryGrid",
                field = "return_amt",//退货金额
                title = "退货金额",
                width = 73,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""


            };
            // Uses the price formatter rather than amount. It is shown only under the sale-price
            // right, together with sale_amt.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting() {
                flag = "PurItemSummaryGrid",
                field = "sale_price",
                title = "售价",
                width = 71,
                align = "right",
                halign = "center",
                formatter = "price",//售价格式
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""


            };

            // Rights come back as a collection and are tested by membership, so one operator can
            // hold several rights at once.
            var priceRights = operGrantSrv.GetPriceRights(operId);
            // The combined right takes priority, and the single-right checks are skipped.
            if (priceRights.Contains(PriceGrantType.BothCostAndSale)) {
                cols.Add(sub_amt);
                cols.Add(plus_amt);
                cols.Add(return_amt);
                cols.Add(pi_amt);
                cols.Add(sub_amt1);
                cols.Add(sale_price);
                cols.Add(sale_Amt);

            } else {
                // Cost right only: tax, margin, return, purchase and subtotal amounts.
                if (priceRights.Contains(PriceGrantType.CostPriceOnly)) {
                    cols.Add(sub_amt);
                    cols.Add(plus_amt);
                    cols.Add(return_amt);
                    cols.Add(pi_amt);
                    cols.Add(sub_amt1);
                }
                // Checked separately from the cost right, so both blocks can add columns in the
                // same call.
                if (priceRights.Contains(PriceGrantType.SalePriceOnly)) {
                    cols.Add(sale_price);
                    cols.Add(sale_Amt);
                }
            }
        }
    }
}
