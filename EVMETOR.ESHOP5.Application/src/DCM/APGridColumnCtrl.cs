/*
 * Builds the operator-dependent columns of the APGrid. After the base class applies its own rights
 * handling, it appends unit price, tax amount and amount columns when the operator holds a price
 * right. Rights come from OperGrantService.GetPriceRights for the given operator id, and the
 * columns are added to the caller's list in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class APGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the base handling of cols is finished before the price columns are
            // appended.
            base.DealColumnsWithOperRights(operId, cols);
            var apSetting = new APSetting();
            var service = new OperGrantService();
            //单价
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "APGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                editable = "0",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            //金额
            t_sys_grid_column_setting subAmt = new t_sys_grid_column_setting()
            {
                flag = "APGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
             orderIndex=10,
                operId = ""
            };

            //税额
            t_sys_grid_column_setting taxAmt = new t_sys_grid_column_setting()
            {
                flag = "APGrid",
                field = "tax_amt",
                title = "税额",
                width = 67,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
             orderIndex=18,
                operId = ""
            };

            // An operator with neither PriceOperate nor PriceView gets none of the three columns;
            // any other right in the list has no effect here.
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);

            // Both branches append the same three columns, so PriceOperate and PriceView give the
            // same result. An operator holding both still gets each column once, because the
            // else-if stops after the first match.
            if (priceRights.Contains(PriceGrantType.PriceOperate))
            {
                // The columns are added in the order price, tax, amount, even though their
                // orderIndex values are 9, 18 and 10.
                cols.Add(price);
                cols.Add(taxAmt);
                cols.Add(subAmt);
            }
            else if (priceRights.Contains(PriceGrantType.PriceView))
            {
                cols.Add(price);
                cols.Add(taxAmt);
                cols.Add(subAmt);
            }
        }
    }
}
