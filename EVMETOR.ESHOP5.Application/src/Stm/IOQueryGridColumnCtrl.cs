/*
 * Appends a sortable sheet-amount column to the stock in/out sheet query grid when the operator
 * holds a price or amount viewing right. The column setting is prepared first and the operator's
 * rights are looked up afterwards. The list passed in is modified in place and nothing already in
 * it is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 出入库单管理中EasyUI查询表格列控制类
    /// </summary>
    public class IOQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 处理EasyUI表格列
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="cols">表格的列</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This setting is tagged with the IOQueryGrid flag, orderIndex 4, sortable "1" and an
            // empty editor. It is built on every call even when no right allows it to be added.
            t_sys_grid_column_setting sheetAmtG = new t_sys_grid_column_setting()
            {
                flag = "IOQueryGrid",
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
           
            OperGrantService operService = new OperGrantService();
            // A new OperGrantService supplies the operator's price rights, and those rights alone
            // choose whether the column is appended.
            List<PriceGrantType> operGrantTypes = operService.GetPriceRights(operId);
            //显示单据金额
            if (operGrantTypes.Contains(PriceGrantType.inPriceShow))
            {
              cols.Add(sheetAmtG);
            }
            //显示单据金额
            else if (operGrantTypes.Contains(PriceGrantType.amtShow))
            {
                // This branch runs only when inPriceShow is missing and appends the same column.
                // An operator with just amtShow still sees sheet_amt; one with neither right does
                // not get it.
                cols.Add(sheetAmtG);
            }

        }
    }
}
