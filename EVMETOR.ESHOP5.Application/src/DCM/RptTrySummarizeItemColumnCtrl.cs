/*
 * Applies the operator's price rights to the "RptTrySummarizeItem" grid's column list. It builds
 * six amount column settings with the same layout as the per-branch item report and reads the
 * operator's PriceGrantType list through OperGrantService. It then appends the permitted columns
 * to cols without touching what is already there. MainSupplier yields all six. Otherwise Branch
 * and BranchWillingly each add their own subset, and the two can combine.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeItemColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Works by side effect on cols; a repeated call on the same list adds duplicate entries
        /// because new setting objects are created each time.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Written into every created column so that the columns belong to this report's grid.
            var flag = "RptTrySummarizeItem";
            // The six columns differ only in field, title, width and orderIndex; all use the
            // "amount" formatter, are sortable, visible and printable, and have an empty operId.
            // orderIndex values 13, 15, 16, 18, 19 and 20 decide display position.
            var sale_total = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "sale_total",
                title = "售价汇总金额",
                width = 100,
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
                orderIndex = 15,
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
                orderIndex = 16,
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
                orderIndex = 18,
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
                orderIndex = 19,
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
                orderIndex = 20,
                operId = ""
            };
            //define service
            IOperGrantService opergrantSrv = new OperGrantService();
            // Only the membership of three PriceGrantType values in this list is consulted; any
            // other values it holds have no effect.
            List<PriceGrantType> priceTypeList = opergrantSrv.GetPriceRights(operId);
            // An operator with MainSupplier gets every column here and the else block never runs,
            // even if Branch or BranchWillingly are also granted.
            if (priceTypeList.Contains(PriceGrantType.MainSupplier))
            {
                cols.Add(sale_total);
                cols.Add(mo_amt);
                cols.Add(notax_mo_amt);
                cols.Add(mi_amt);
                cols.Add(notax_mi_amt);
                cols.Add(tax_amt);
            }
            else
            {
                // Branch grants the transfer-out, transfer-in and tax amounts, with and without
                // tax, but not sale_total.
                if (priceTypeList.Contains(PriceGrantType.Branch))
                {
                    cols.Add(mo_amt);
                    cols.Add(notax_mo_amt);
                    cols.Add(mi_amt);
                    cols.Add(notax_mi_amt);
                    cols.Add(tax_amt);
                }
                // Evaluated independently of the Branch check; for example, an operator with only
                // BranchWillingly ends up with sale_total as the single added column.
                if (priceTypeList.Contains(PriceGrantType.BranchWillingly))
                {
                    cols.Add(sale_total);
                }
            }
        }
    }
}
