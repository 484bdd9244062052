/*
 * Adds one price column and six amount columns to the RptSaleAnalysisItemNoGroup grid's column
 * list, depending on the operator's price rights. Each column is built as a
 * t_sys_grid_column_setting with right alignment, the amount formatter, sortable, visible and
 * printable flags, an empty operator id and its own orderIndex. The method then asks
 * OperGrantService for the operator's rights and appends all seven columns only when those rights
 * include Retail or None. The caller's list is changed in place, so the caller sees the new
 * columns after the call returns.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Implements IGridColumnCtrl for this report grid and keeps no fields, so nothing carries over
    /// from one call to the next.
    /// </summary>
    public class RptSaleAnalysisItemNoGroupGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends to cols rather than replacing it and does not look for columns already present,
        /// so calling it twice on one list adds each field twice; nothing is added when the rights
        /// list holds neither Retail nor None.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The seven columns carry orderIndex 24, 26, 28, 30, 33, 34 and 35; this one has the
            // lowest index (24) but is appended fifth below, so the Add order does not follow
            // orderIndex.
            t_sys_grid_column_setting saleBranchPrice = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "sale_branch_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = "",
            };
            // The sale, return and gift amount columns use width 100, while the price, subtotal,
            // pre-tax and tax columns use 80.
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = 26,
                operId = "",
            };
            t_sys_grid_column_setting retAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "ret_amt",
                title = "退货金额",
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
                orderIndex = 28,
                operId = "",
            };
            t_sys_grid_column_setting givAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "giv_amt",
                title = "赠送金额",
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
                orderIndex = 30,
                operId = "",
            };
            t_sys_grid_column_setting sumAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 33,
                operId = "",
            };
            t_sys_grid_column_setting notTaxAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "not_tax_amt",
                title = "不含税金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = "",
            };
            t_sys_grid_column_setting taxAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoGroup",
                field = "tax_amt",
                title = "税额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = "",
            };
            // A new OperGrantService is created on every call, and the returned price-right list
            // is only searched with Contains.
            OperGrantService grantService = new OperGrantService();
            List<PriceGrantType> priceRightByOperIdList = grantService.GetPriceRights(operId);
            // Retail and None lead to the same seven columns in the same order, and any other set
            // of rights leaves cols unchanged; if the list holds both values, only the first
            // branch runs, so the columns are still added once.
            if (priceRightByOperIdList.Contains(PriceGrantType.Retail))
            {
                // Appended in the order sale, return, gift, subtotal, branch price, pre-tax, tax;
                // the setting objects are built fresh on each call, so no instance is shared
                // between calls.
                cols.Add(saleAmt);
                cols.Add(retAmt);
                cols.Add(givAmt);
                cols.Add(sumAmt);
                cols.Add(saleBranchPrice);
                cols.Add(notTaxAmt);
                cols.Add(taxAmt);
            }
            else if (priceRightByOperIdList.Contains(PriceGrantType.None))
            {
                cols.Add(saleAmt);
                cols.Add(retAmt);
                cols.Add(givAmt);
                cols.Add(sumAmt);
                cols.Add(saleBranchPrice);
                cols.Add(notTaxAmt);
                cols.Add(taxAmt);
            }
        }
    }
}
