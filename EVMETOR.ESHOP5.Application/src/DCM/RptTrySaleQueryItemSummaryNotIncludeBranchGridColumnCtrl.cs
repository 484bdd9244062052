/*
 * Adds the money columns to the grid column list of the per-item sales summary report, depending
 * on what price rights the operator holds. The base class processes the list first, then five
 * amount column settings (sales, return, gift, discount and amount subtotal) are built under this
 * report's flag. They are appended only when the operator's price rights include ALL or SALEPRICE;
 * otherwise the list stays as the base call left it and the amount columns never reach the grid.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Column control for the per-item sales summary grid; the field names it adds match the amount
    /// properties of RptTrySaleQueryItemSummaryNotIncludeBranchDTO.
    /// </summary>
    public class RptTrySaleQueryItemSummaryNotIncludeBranchGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place and returns nothing, so callers see the added columns through the
        /// same list they passed in.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs the shared column handling before any amount columns are appended, so the added
            // settings are not touched by it.
            base.DealColumnsWithOperRights(operId, cols);

            // Each setting carries the report flag and an empty operId, and is right-aligned with
            // the "amount" formatter; orderIndex gives its position value (3 here, then 5, 7, 8
            // and 10 for the others).
            t_sys_grid_column_setting saleamt = new t_sys_grid_column_setting()
            {
                flag = "RptTrySaleQueryItemSummaryNotIncludeBranch",
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = 3,
                operId = ""
            };
            t_sys_grid_column_setting retamt = new t_sys_grid_column_setting()
            {
                flag = "RptTrySaleQueryItemSummaryNotIncludeBranch",
                field = "ret_amt",
                title = "退货金额",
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
                orderIndex = 5,
                operId = ""
            };
            // The gift amount column is the only one of the five given a width of 110 instead of
            // 90.
            t_sys_grid_column_setting givamt = new t_sys_grid_column_setting()
            {
                flag = "RptTrySaleQueryItemSummaryNotIncludeBranch",
                field = "giv_amt",
                title = "赠送金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting dctamt = new t_sys_grid_column_setting()
            {
                flag = "RptTrySaleQueryItemSummaryNotIncludeBranch",
                field = "dct_amt",
                title = "让利金额",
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
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting sumamt = new t_sys_grid_column_setting()
            {
                flag = "RptTrySaleQueryItemSummaryNotIncludeBranch",
                field = "sum_amt",
                title = "金额小计",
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
                orderIndex = 10,
                operId = ""
            };
            // Price rights are fetched per call for the given operator id, as a list of
            // PriceGrantType values.
            OperGrantService grantService = new OperGrantService();
            List<PriceGrantType> grantTypes = grantService.GetPriceRights(operId);
            // ALL and SALEPRICE lead to the same five columns being added in the same order; any
            // other combination of rights adds none of them.
            if (grantTypes.Contains(PriceGrantType.ALL))
            {
                cols.Add(saleamt);
                cols.Add(retamt);
                cols.Add(givamt);
                cols.Add(dctamt);
                cols.Add(sumamt);
            }
            else
            {
                if (grantTypes.Contains(PriceGrantType.SALEPRICE))
                {
                    cols.Add(saleamt);
                    cols.Add(retamt);
                    cols.Add(givamt);
                    cols.Add(dctamt);
                    cols.Add(sumamt);
                }
            }
        }
    }
}
