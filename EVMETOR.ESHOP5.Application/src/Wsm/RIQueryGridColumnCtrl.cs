/*
 * Decides whether the receipt query grid shows the document amount column for an operator. It
 * implements the interface directly, with no base step. It appends at most one "RIQueryGrid"
 * column, sheet_amt, to the list passed in, based on the operator's price rights.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RIQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting colSheetAmt = new t_sys_grid_column_setting
            {
                flag = "RIQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // Both branches add the same column, so the rule reduces to 全部可见 or 进价. An operator
            // holding only 零售价 or 会员价 gets no sheet_amt column.
            if (priceRights.Contains(PriceGrantType.全部可见))
            {
                cols.Add(colSheetAmt);
            }
            else if (priceRights.Contains(PriceGrantType.进价))
            {
                cols.Add(colSheetAmt);
            }
        }
    }
}
