/*
 * Appends five amount columns, tagged RptTrySummarizeClass, to a grid's column list according to
 * the operator's price rights. DealColumnsWithOperRights builds each column as a new object,
 * fetches the rights through OperGrantService, and adds all five when PurchasePrice or RetailPrice
 * is among them. Otherwise the caller's list is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeClassColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The result reaches the caller only through cols, which is modified in place. New column
        /// objects are made on every call, so no entry is shared across calls.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This value becomes the flag of each column built below.
            var tag = "RptTrySummarizeClass";
            // Apart from field, title and orderIndex, the five columns are identical: width 90,
            // right-aligned cells with a centred header, the amount formatter, sortable, visible,
            // printable, and no checkbox, editor or styler. Their orderIndex values are 7, 8, 10,
            // 11 and 12, so this method leaves index 9 unset.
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

            // A new service is made per call. The list it returns is read only by the two Contains
            // tests.
            IOperGrantService opergran4service = new OperGrantService();
            List<PriceGrantType> lstPriceRights = opergran4service.GetPriceRights(operId);
            // Because this test comes first, an operator holding both rights lands here and gets
            // the five columns once, in this order.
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
                // Reached only without PurchasePrice but with RetailPrice, and adds the same five
                // columns. With neither right, cols ends with only its original entries.
                cols.Add(mo_amt_col);
                cols.Add(notax_mo_amt_col);
                cols.Add(mi_amt_col);
                cols.Add(notax_mi_amt_col);
                cols.Add(tax_amt_col);
            }
        }
    }
}
