/*
 * Adds the requisition amount column (real_amt) to the replenishment trace summary grid only for
 * operators whose price rights allow it. The column setting is built in full here. The operator's
 * rights come from OperGrantService.GetPriceRights, and the setting is appended to the caller's
 * list, which is changed in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptReplenishTraceSumColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // 要货金额
            t_sys_grid_column_setting realAmt = new t_sys_grid_column_setting
            {
                flag = "RptReplenishTraceSum",
                field = "real_amt",
                title = "要货金额",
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
                orderIndex = 5,
                operId = ""
            };
            OperGrantService og = new OperGrantService();
            // 查出该操作员有价格相关的权限
            List<PriceGrantType> prices = og.GetPriceRights(operId);
            // 如果有【商品零售价 + 进价】的权限，则添加表格信息，否则隐藏
            if (prices.Contains(PriceGrantType.全部价格权限))
            {
                cols.Add(realAmt);
                // Returning here keeps an operator who holds both rights from getting the column a
                // second time through the next check.
                return;
            }
            else if (prices.Contains(PriceGrantType.进价价格权限))// 补 要货金额
            {
                // With neither right the list is left unchanged, so the amount column is absent.
                cols.Add(realAmt);
            }
        }
    }
}
