/*
 * Adds the amount columns of the "RptTrySummarizeSheet" grid according to the operator's price
 * rights. DealColumnsWithOperRights builds five settings for the transfer-out, transfer-in and tax
 * amounts. It reads the operator's PriceGrantType list from OperGrantService and appends the
 * columns to cols in place. MainSupplier and Branch both grant the same five columns, and any
 * other right grants none. This grid has no sale-price column, so BranchWillingly is not
 * consulted.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeSheetColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The caller's list is extended, not replaced; calling twice with the same list adds each
        /// column twice.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Marks each created column as belonging to this report's grid.
            var flag = "RptTrySummarizeSheet";
            // All five use the "amount" formatter, right alignment, sortable "1", hidden "0",
            // isPrint "1" and an empty operId. orderIndex values 9, 10, 12, 13 and 14 fix their
            // display positions.
            var mo_amt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 9,
                operId = ""
            };
            var notax_mo_amt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 10,
                operId = ""
            };
            var mi_amt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 12,
                operId = ""
            };
            var notax_mi_amt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 13,
                operId = ""
            };
            var tax_amt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 14,
                operId = ""
            };
            //define service
            IOperGrantService opergrantSrv = new OperGrantService();
            // Only MainSupplier and Branch are checked in this list.
            List<PriceGrantType> priceTypeList = opergrantSrv.GetPriceRights(operId);
            // The else-if means the five columns are added once even when both rights are present.
            if (priceTypeList.Contains(PriceGrantType.MainSupplier))
            {
                cols.Add(mo_amt);
                cols.Add(notax_mo_amt);
                cols.Add(mi_amt);
                cols.Add(notax_mi_amt);
                cols.Add(tax_amt);
            }
            else if (priceTypeList.Contains(PriceGrantType.Branch))
            {
                // Same set as the MainSupplier branch; operators holding only BranchWillingly or
                // no right get no amount columns in this grid.
                cols.Add(mo_amt);
                cols.Add(notax_mo_amt);
                cols.Add(mi_amt);
                cols.Add(notax_mi_amt);
                cols.Add(tax_amt);
            }
        }
    }
}
