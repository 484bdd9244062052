/*
 * Adjusts the grid columns of the RT summary report by the operator's rights. The base class
 * processes the list first, and four amount columns are then appended only when the operator's
 * price rights include LookAll or Statistics. Each added column copies the flag of the first
 * existing column, and its orderIndex sets where it appears.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurRTQuerySummaryGrilColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place, so the caller sees the added columns in the same list.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before the additions, so the amount columns are added after the base class has
            // handled the existing ones.
            base.DealColumnsWithOperRights(operId, cols);
            // Reading cols[0].flag requires at least one column after the base call; an empty list
            // throws ArgumentOutOfRangeException.
            t_sys_grid_column_setting sheet_amt_col = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sheet_amt",
                title = "预退单金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // orderIndex 7, 8 and 9 keep the sheet amount, the total returned and the difference
            // side by side, matching the sheet-level columns of the query.
            t_sys_grid_column_setting retTotalAmtCol = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "ret_total_amt",
                title = "已退货总额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting diff_amt_col = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "diff_amt",
                title = "差额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // orderIndex 21 places the per-RO return amount further along, among the columns that
            // describe the RO sheet.
            t_sys_grid_column_setting return_amt_col = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "return_amt",
                title = "退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // Rights are fetched for the given operator on every call.
            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // LookAll and Statistics each add all four columns, in the same order.
            if (priceRights.Contains(PriceGrantType.LookAll))
            {
                cols.Add(sheet_amt_col);
                cols.Add(retTotalAmtCol);
                cols.Add(diff_amt_col);
                cols.Add(return_amt_col);
            }
            else if (priceRights.Contains(PriceGrantType.Statistics))
            {
                cols.Add(sheet_amt_col);
                cols.Add(retTotalAmtCol);
                cols.Add(diff_amt_col);
                cols.Add(return_amt_col);
            }
        }


    }
}
