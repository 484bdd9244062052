/*
 * Adds five amount columns, tagged RptTrySummarizeBrand, to a grid's column list when the operator
 * has price rights. DealColumnsWithOperRights builds every column new, reads the operator's rights
 * from OperGrantService, and appends all five to the caller's list if those rights contain
 * PurchasePrice or RetailPrice. Without either right, the list is left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeBrandColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The method returns nothing and changes cols in place. The column objects are created on
        /// each call, so appended entries are never shared between calls.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each column built below is given this flag value.
            var tag = "RptTrySummarizeBrand";
            // The five columns differ only in field, title and orderIndex. All are width 90,
            // right-aligned with a centred header, use the amount formatter, and are sortable,
            // visible, printable, with no checkbox, editor or styler. Their orderIndex values are
            // 7, 8, 10, 11 and 12, so index 9 is not set here.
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

            // A fresh service instance is made per call. Its rights list is only read by the
            // Contains checks that follow.
            IOperGrantService opergran4service = new OperGrantService();
            List<PriceGrantType> lstPriceRights = opergran4service.GetPriceRights(operId);
            // Checked first, so an operator with both rights matches here and the five columns are
            // appended once, in this order.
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
                // Runs only when PurchasePrice is absent and RetailPrice is present, and appends
                // the same five columns. With neither right, cols keeps only its incoming entries.
                cols.Add(mo_amt_col);
                cols.Add(notax_mo_amt_col);
                cols.Add(mi_amt_col);
                cols.Add(notax_mi_amt_col);
                cols.Add(tax_amt_col);
            }
        }
    }
}
