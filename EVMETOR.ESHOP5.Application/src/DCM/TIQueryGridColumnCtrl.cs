/*
 * Adds a sortable sheet_amt column to the TIQueryGrid column list when the operator holds the
 * allow or the hide_price_sale price right. It implements IGridColumnCtrl directly, so no base
 * processing runs, and otherwise the list is left as passed in.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TIQueryGridColumnCtrl : IGridColumnCtrl
    {
       

        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            
            t_sys_grid_column_setting buyAmt = new t_sys_grid_column_setting
            {
                flag = "TIQueryGrid",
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
                orderIndex = 5,
                operId = ""
            };

            OperGrantService operService = new OperGrantService();
            // Either right adds the same column. With neither, sheet_amt is simply absent from the
            // list.
            List<PriceGrantType> priceCols = operService.GetPriceRights(operId);
            //开启：有进价权限 需要显示进价和进价金额
            if (priceCols.Contains(PriceGrantType.allow))
            {
             
                cols.Add(buyAmt);
            }
            else if (priceCols.Contains(PriceGrantType.hide_price_sale))
            {
                //兼容参数：有进价金额权限
                cols.Add(buyAmt);
            }
        }
    }
}
