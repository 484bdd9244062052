/*
 * Adds five amount columns to a report grid's column list, depending on the operator's price
 * rights. DealColumnsWithOperRights builds each column as a new t_sys_grid_column_setting and asks
 * OperGrantService for the operator's price rights. It appends all five columns to the caller's
 * list when those rights include PurchasePrice or RetailPrice, and otherwise leaves the list as it
 * was. The only effect of the call is on the list passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Nothing is returned; the caller sees the result only through cols. Each call creates
        /// fresh column objects, so the entries it appends are not shared with other calls.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every column built below gets this value as its flag.
            var tag = "RptTrySummarizeBranch";
            // All five columns share one layout: width 90, right-aligned cells with a centred
            // header, the amount formatter, sortable, visible, printable, no checkbox, editor or
            // styler, and an empty operId. orderIndex is 7 here, and the others use 8, 10, 11 and
            // 12, so this method never sets index 9.
            t_sys_grid_column_setting mo_amt_col = new t_sys_grid_column_setting()
            {
                flag = tag,
                field = "mo_amt",
                title = "调出金额",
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
                orderIndex = 7,
                operId=""
            };
            t_sys_grid_column_setting notax_mo_amt_col = new t_sys_grid_column_setting()
            {
                flag = tag,
                field = "notax_mo_amt",
                title = "不含税调出金额",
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
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting mi_amt_col = new t_sys_grid_column_setting()
            {
                flag = tag,
                field = "mi_amt",
                title = "调入金额",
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
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting notax_mi_amt_col = new t_sys_grid_column_setting()
            {
                flag = tag,
                field = "notax_mi_amt",
                title = "不含税调入金额",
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
            t_sys_grid_column_setting tax_amt_col = new t_sys_grid_column_setting()
            {
                flag = tag,
                field = "tax_amt",
                title = "税额",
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
                orderIndex = 12,
                operId = ""
            };

            // A new service is created on each call. The rights list it returns is read only by
            // the two Contains checks below.
            IOperGrantService opergran4service = new OperGrantService();
            List<PriceGrantType> lstPriceRights = opergran4service.GetPriceRights(operId);
            // This check runs first, so an operator holding both PurchasePrice and RetailPrice
            // takes this branch and gets the five columns added once, in this order.
            if (lstPriceRights.Contains(PriceGrantType.PurchasePrice))
            {
                cols.Add(mo_amt_col);
                cols.Add(notax_mo_amt_col);
                cols.Add(mi_amt_col);
                cols.Add(notax_mi_amt_col);
                cols.Add(tax_amt_col);

            }
            else if (lstPriceRights.Contains(PriceGrantType.RetailPrice))
            {
                // Reached only without PurchasePrice. RetailPrice adds the same five columns in
                // the same order. With neither right, nothing is added and cols keeps only what
                // the caller passed.
                cols.Add(mo_amt_col);
                cols.Add(notax_mo_amt_col);
                cols.Add(mi_amt_col);
                cols.Add(notax_mi_amt_col);
                cols.Add(tax_amt_col);
            }
        }
    }
}
