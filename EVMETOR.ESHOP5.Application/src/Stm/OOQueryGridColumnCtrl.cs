/*
 * Appends a sortable sheet-amount column to the assembly query grid when the operator holds a
 * price or amount viewing right. The column setting is created first, then the operator's rights
 * are fetched and tested. The only effect on the caller's list is at most one entry appended at
 * its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组装管理中EasyUI查询表格列控制类
    /// </summary>
    public class OOQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 处理EasyUI表格列
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="cols">表格的列</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This setting carries the OOQueryGrid flag and uses orderIndex 5, one higher than the
            // other query grids. Like them, it has sortable "1" and an empty editor, and it is
            // built on every call.
            t_sys_grid_column_setting sheetAmtG = new t_sys_grid_column_setting()
            {
                flag = "OOQueryGrid",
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
            // The operator's price rights are fetched through a freshly created OperGrantService
            // for each call.
            List<PriceGrantType> operGrantTypes = operService.GetPriceRights(operId);
            //显示单据金额
            if (operGrantTypes.Contains(PriceGrantType.inPriceShow))
            {
                cols.Add(sheetAmtG);
            }
            //显示单据金额
            else if (operGrantTypes.Contains(PriceGrantType.amtShow))
            {
                // This branch is reached only without inPriceShow and adds the identical column.
                // Either right therefore shows sheet_amt, while an operator holding neither right
                // gets no amount column from this method.
                cols.Add(sheetAmtG);
            }
        }
    }
}
