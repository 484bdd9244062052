/*
 * Appends the amount columns of the staff-efficiency grid (sales, sales per person and sales per
 * area) to the column list, after the base class has processed it, but only for operators whose
 * price rights allow them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSalePeopleAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantSrv = new OperGrantService();

            #region 权限字段定义
            // The three columns share flag, formatting and print settings; orderIndex 5, 6 and 7
            // fix their relative order.
            t_sys_grid_column_setting col_so_amt = new t_sys_grid_column_setting
            {
                flag = "RptBranchSalePeopleAnalysis",
                field = "sale_amt",
                title = "销售金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            t_sys_grid_column_setting col_avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptBranchSalePeopleAnalysis",
                field = "rjamt",
                title = "人均销售额",
                width = 79,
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
                operId = "",
            };
            t_sys_grid_column_setting col_avg_profit_amt = new t_sys_grid_column_setting
            {
                flag = "RptBranchSalePeopleAnalysis",
                field = "branchamt",
                title = "零售平效",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };

            // Both branches append the same three columns, so they appear when the rights contain
            // All or HidePurchasePrice. With any other rights the grid gets none of them, because
            // the columns are only ever added here, never removed.
            List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId);

            if (priceGrants.Contains(PriceGrantType.All))
            {
                cols.Add(col_so_amt);
                cols.Add(col_avg_cost_amt);
                cols.Add(col_avg_profit_amt);
            }
            else
            {
                if (priceGrants.Contains(PriceGrantType.HidePurchasePrice))
                {
                    cols.Add(col_so_amt);
                    cols.Add(col_avg_cost_amt);
                    cols.Add(col_avg_profit_amt);
                }
            }

            #endregion
        }
    }
}
