/*
 * Adds the sheet amount column to the DIQueryGrid when the operator's price rights allow it; no
 * other column is affected.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class DIQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //金额
            t_sys_grid_column_setting sheetAmt = new t_sys_grid_column_setting()
            {
                flag = "DIQueryGrid",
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
              orderIndex=5,
                operId = ""
            };

            var service = new OperGrantService();

            // Rights are looked up on each call for the given operator id.
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);

            // Either PriceOperate or PrintBarCode adds sheet_amt once, and the else-if prevents a
            // second copy when both are held. Any other set of rights leaves cols unchanged.
            if (priceRights.Contains(PriceGrantType.PriceOperate))
            {
                cols.Add(sheetAmt);
            }
            else if (priceRights.Contains(PriceGrantType.PrintBarCode))
            {
                cols.Add(sheetAmt);
            }
        }
    }
}
