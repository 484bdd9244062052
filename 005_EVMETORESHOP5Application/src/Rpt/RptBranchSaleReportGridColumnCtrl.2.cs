using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Shows the five priced columns according to the operator's price rights.
    /// </summary>
    public class RptBranchSaleReportGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantSrv = new OperGrantService();

            #region 权限字段定义
            // flag is copied from cols[0], so the list must not be empty after the base call or
            // the indexer throws.
            t_sys_grid_column_setting col_so_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "so_amt",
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
                orderIndex = 3,
                operId = "",
            };

            t_sys_grid_column_setting col_avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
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
                orderIndex = 4,
                operId = "",
            };
            t_sys_grid_column_setting col_avg_profit_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_profit_amt",
                title = "毛利",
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
                orderIndex = 5,
                operId = "",
            };
            // profit_rate is a fraction from the query, for example 0.25, which the percent
            // formatter displays.
            t_sys_grid_column_setting col_profit_rate = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_rate",
                title = "毛利率",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };
            t_sys_grid_column_setting col_netmargin_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "netmargin_amt",
                title = "净利润",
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

            List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId);

            // All adds every priced column. Otherwise HidePurchasePrice adds only the sales
            // amount, and HideRetailPrice adds cost, gross profit and net profit. profit_rate
            // appears only with All, so an operator with both flags gets four columns.
            if (priceGrants.Contains(PriceGrantType.All))
            {
                cols.Add(col_so_amt);
                cols.Add(col_avg_cost_amt);
                cols.Add(col_avg_profit_amt);
                cols.Add(col_profit_rate);
                cols.Add(col_netmargin_amt);

            }
            else
            {
                if (priceGrants.Contains(PriceGrantType.HidePurchasePrice))
                {
                    cols.Add(col_so_amt);
                }

                if (priceGrants.Contains(PriceGrantType.HideRetailPrice))
                {
                    cols.Add(col_avg_cost_amt);
                    cols.Add(col_avg_profit_amt);
                    cols.Add(col_netmargin_amt);
                }
            }

            #endregion
        }
    }
}
