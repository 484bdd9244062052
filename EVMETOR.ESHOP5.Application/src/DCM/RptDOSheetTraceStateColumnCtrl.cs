/*
 * Adds two amount columns, the outbound sheet amount and the received amount, to the
 * RptDOSheetTraceState grid's column list, but only for operators whose price rights include Grant
 * or St.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptDOSheetTraceStateColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Both columns are right-aligned, sortable, printable and use the amount formatter;
            // orderIndex 9 and 11 place them among the grid's other columns, and operId is left
            // empty.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting()
            {
                flag = "RptDOSheetTraceState",
                field = "sheet_amt",
                title = "出库单据金额",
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
                orderIndex = 9,
                operId = ""
            };

            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting()
            {
                flag = "RptDOSheetTraceState",
                field = "di_sheet_amt",
                title = "收货金额",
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

            OperGrantService operGrantSrv = new OperGrantService();
            // Rights are looked up on each call through a new OperGrantService.
            List<PriceGrantType> rights = operGrantSrv.GetPriceRights(operId);
            // Either right appends the same two columns in the same order; an operator with
            // neither gets the list back unchanged, so the amounts stay out of the grid.
            if (rights.Contains(PriceGrantType.Grant))
            {
                cols.Add(col1);
                cols.Add(col2);
            }
            else if (rights.Contains(PriceGrantType.St))
            {
                cols.Add(col1);
                cols.Add(col2);
            }
        }
    }
}
