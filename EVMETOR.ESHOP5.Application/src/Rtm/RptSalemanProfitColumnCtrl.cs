/*
 * Adds warehouse and money columns to the "RptSalemanProfit" grid. Warehouse number and name are
 * added whenever the system variable multi_warehouse is on, whatever the operator. The sales
 * amount, gross-profit and profit-rate columns are then added according to the operator's price
 * rights from OperGrantService. Nothing is ever removed from cols.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanProfitColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The money columns take orderIndex 5 to 7. These definitions use empty strings for
            // sortable and checkbox rather than "0" or "1".
            var col_sale_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSalemanProfit",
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
                orderIndex = 5,
                operId = ""
            };

            var col_sale_profit = new t_sys_grid_column_setting()
            {
                flag = "RptSalemanProfit",
                field = "sale_profit",
                title = "毛利",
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
            // The rate column is bound to field avg_pre and uses the percent formatter.
            var col_sale_profitRate = new t_sys_grid_column_setting()
            {
                flag = "RptSalemanProfit",
                field = "avg_pre",
                title = "毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            // The warehouse columns take orderIndex 8 and 9, placing them after the money columns
            // even though they are added to the list first.
            var colCkBranchNo = new t_sys_grid_column_setting()
            {
                flag = "RptSalemanProfit",
                field = "ck_branch_no",
                title = "仓库编号",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            var colCkBranchName = new t_sys_grid_column_setting()
            {
                flag = "RptSalemanProfit",
                field = "ck_branch_name",
                title = "仓库名称",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            IOperGrantService grantSrv = new OperGrantService();
            List<PriceGrantType> pris = grantSrv.GetPriceRights(operId);

            ISysSettingService sysSrv = new SysSettingService();
            // This choice depends only on the multi_warehouse variable; operId plays no part in
            // it.
            bool multiWarehouse = sysSrv.ShowSysVarId("multi_warehouse");
            if (multiWarehouse)
            {
                cols.Add(colCkBranchNo);
                cols.Add(colCkBranchName);
            }

            // The all right adds all three money columns.
            if (pris.Contains(PriceGrantType.all))
            {
                cols.Add(col_sale_amt);
                cols.Add(col_sale_profit);
                cols.Add(col_sale_profitRate);
            }
            else
            {
                // Without all, seeAmountOnly gives only the sales amount and takes precedence.
                // Because the profit check is an else-if, an operator with both seeAmountOnly and
                // seeProfitOnly sees the amount but neither the profit nor the rate. With neither
                // right, no money column is added.
                if (pris.Contains(PriceGrantType.seeAmountOnly))
                {
                    cols.Add(col_sale_amt);
                }
                else if (pris.Contains(PriceGrantType.seeProfitOnly))
                {
                    cols.Add(col_sale_profit);
                    cols.Add(col_sale_profitRate);
                }
                    
            }
        } 
    }
}
