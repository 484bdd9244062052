/*
 * Appends the four amount columns of the day-sum gross-profit summary grid to a caller's column
 * list, depending on the operator's price rights: sale, return, gift and subtotal amounts. The
 * base class processes the list first. The four column settings are then built and added either
 * together or not at all. An operator whose price rights include COST or NOPRICE gets all four; an
 * operator with neither gets none of them from this method.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisSumGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs before these additions, so whatever it does to the list happens
            // first and the columns below are appended after it.
            base.DealColumnsWithOperRights(operId, cols);

            var service = new Domain.Admin.Implement.OperGrantService();

            // The four settings share the grid flag and amount formatting and differ only in
            // field, title and orderIndex (4, 6, 8, 10). They are created on every call but reach
            // the list only through the rights check below.
            t_sys_grid_column_setting col17 = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = 4,
                operId = ""
            };
            t_sys_grid_column_setting col18 = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "ret_amt",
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
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting col34 = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "giv_amt",
                title = "赠送金额",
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
            t_sys_grid_column_setting col35 = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "sum_amt",
                title = "金额小计",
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
                orderIndex = 10,
                operId = ""
            };

            #region 价格查看权限控制
                var priceGrants = service.GetPriceRights(operId);
                // Both branches add the same four columns; the else-if keeps an operator holding
                // both COST and NOPRICE from getting each column twice.
                if (priceGrants.Contains(PriceGrantType.COST))
                {
                    cols.Add(col17);
                    cols.Add(col18);
                    cols.Add(col34);
                    cols.Add(col35);
                }
                else if (priceGrants.Contains(PriceGrantType.NOPRICE))
                {
                    cols.Add(col17);
                    cols.Add(col18);
                    cols.Add(col34);
                    cols.Add(col35);
                }
                #endregion
        }

    } 

}
