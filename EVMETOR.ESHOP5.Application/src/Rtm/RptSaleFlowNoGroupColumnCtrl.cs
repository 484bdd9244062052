/*
 * Decides which money columns of the "RptSaleFlowNoGroup" grid an operator may see, by appending
 * column settings to the list the caller passes in. The method builds seven fixed column
 * definitions, asks OperGrantService for the operator's price rights, and adds a subset based on
 * those rights. Columns the operator may not see are never added, so the grid shows no trace of
 * them.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Implements IGridColumnCtrl and holds no state, so one instance can serve any operator.
    /// </summary>
    public class RptSaleFlowNoGroupColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends to cols in place and returns nothing. Columns already in cols are neither
        /// checked nor removed, so calling twice on the same list adds the allowed columns twice.
        /// operId is used only for the GetPriceRights call.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Selling price and selling amount columns use orderIndex 8 and 9. Each definition
            // stores sortable, hidden, checkbox and isPrint as "1"/"0" strings and leaves operId
            // empty.
            t_sys_grid_column_setting col_sale_price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "sale_price",
                title = "销售价格",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting col_sale_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // Original price and original amount columns use orderIndex 10 and 11.
            t_sys_grid_column_setting col_source_price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "source_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting col_source_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "source_amt",
                title = "原价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // The discount column is the only one of the seven created with sortable "0".
            t_sys_grid_column_setting col_discount_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "discount_amt",
                title = "折让金额",
                width = 90,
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
            // Purchase price and purchase amount make up the cost group at orderIndex 12 and 13.
            // An operator sees them with either the all right or the seeCostPriceOnly right.
            t_sys_grid_column_setting col_in_price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "in_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting col_in_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "in_amt",
                title = "进价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            IOperGrantService grantSrv = new OperGrantService();
            List<PriceGrantType> pris = grantSrv.GetPriceRights(operId);

            // The all right wins outright: all seven columns are added and the other rights are
            // not examined.
            if (pris.Contains(PriceGrantType.all))
            {
                cols.Add(col_sale_price);
                cols.Add(col_sale_amt);
                cols.Add(col_source_price);
                cols.Add(col_source_amt);
                cols.Add(col_discount_amt);
                cols.Add(col_in_price);
                cols.Add(col_in_amt);
            }
            else
            {
                // Without all, the two checks below are independent. An operator holding both
                // seeAmountOnly and seeCostPriceOnly gets all seven columns, the sales group first
                // and then the cost group. One holding neither gets none of them.
                if (pris.Contains(PriceGrantType.seeAmountOnly))
                {
                    cols.Add(col_sale_price);
                    cols.Add(col_sale_amt);
                    cols.Add(col_source_price);
                    cols.Add(col_source_amt);
                    cols.Add(col_discount_amt);
                }

                if (pris.Contains(PriceGrantType.seeCostPriceOnly))
                {
                    cols.Add(col_in_price);
                    cols.Add(col_in_amt);
                }
            }
        }
    }
}
