/*
 * Adds the "SOQueryGrid" sheet-amount column to the caller's list only when the operator's price
 * rights include no or amt. Any other grant adds nothing. Unlike the detail-grid classes, this
 * class implements IGridColumnCtrl directly, so no base handling runs first.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售单查询列表
    /// </summary>
    public class SOQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This column has sortable "1" and an empty editor, unlike the editable price columns
            // of the detail grid.
            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting { flag = "SOQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            OperGrantService ogSerivce = new OperGrantService();
            //添加查看权限
            List<PriceGrantType> grantTypes = ogSerivce.GetPriceRights(operId);
            // no and amt both lead to the same single column, and the branches are exclusive, so
            // the column is added at most once per call.
            if (grantTypes.Contains(PriceGrantType.no))
            {
                cols.Add(col4);
            }
            else
            {
                if (grantTypes.Contains(PriceGrantType.amt))
                {
                    cols.Add(col4);
                }
            }
          
        }

    }
}
