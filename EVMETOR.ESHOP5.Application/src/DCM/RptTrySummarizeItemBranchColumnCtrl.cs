/*
 * Adds the price-bearing amount columns to the "RptTrySummarizeItemBranch" grid, choosing them by
 * the operator's price rights. DealColumnsWithOperRights builds six column settings and asks
 * OperGrantService for the operator's PriceGrantType list. It then appends a subset of the six to
 * the caller's list in place. MainSupplier gets all six. Otherwise the Branch right adds the
 * transfer-out, transfer-in and tax columns and BranchWillingly adds the sale-price total, so an
 * operator with both gets all six and one with neither gets none. Nothing already in the list is
 * removed or reordered.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeItemBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols rather than returning a list; every call creates new setting objects, so
        /// two calls on the same list append each granted column twice.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each column built below carries this flag, tying it to this report's grid.
            var flag = "RptTrySummarizeItemBranch";
            // All six settings share a right-aligned "amount" formatter, sortable "1", hidden "0"
            // and isPrint "1", with an empty operId; only field, title, width and orderIndex
            // differ. Display position comes from orderIndex (13, 15, 16, 18, 19, 20), not from
            // the order of the Add calls.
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
            // The rights returned here alone decide which of the six columns reach cols.
            List<PriceGrantType> priceTypeList = opergrantSrv.GetPriceRights(operId);
            // MainSupplier takes priority: when present, the Branch and BranchWillingly checks are
            // skipped, so no column is added twice.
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
                // This check and the BranchWillingly one below are separate ifs, not else-if; an
                // operator holding both receives the same six columns as MainSupplier.
                if (priceTypeList.Contains(PriceGrantType.Branch))
                {
                    cols.Add(mo_amt);
                    cols.Add(notax_mo_amt);
                    cols.Add(mi_amt);
                    cols.Add(notax_mi_amt);
                    cols.Add(tax_amt);
                }
                // sale_total is the only column granted by BranchWillingly on its own.
                if (priceTypeList.Contains(PriceGrantType.BranchWillingly))
                {
                    cols.Add(sale_total);
                }
            }
        }
    }
}
