/*
 * Adjusts a grid's column list to the operator's price rights. After the base class has processed
 * the list, it builds six money columns: retail price, average sale price, sale amount, sales
 * cost, profit and margin rate. It appends them by right: All adds all six, SalePrice the first
 * three and Cost the last three, and an operator with neither right gets none of them. The columns
 * are created fresh on each call with orderIndex 6 to 11, and their field names match properties
 * of RptNewItemSaleWhSummaryDTO.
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
    public class RptNewItemSaleWhSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs first, so the price columns are appended after whatever it
            // leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);

            #region 不含价格权限的列
            // Each column is a new object with an empty operId. avg_rate alone uses the percent
            // formatter; the other five use amount.
            t_sys_grid_column_setting pp2 = new t_sys_grid_column_setting { flag = "RptNewItemSaleWhSummary", field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting pp4 = new t_sys_grid_column_setting { flag = "RptNewItemSaleWhSummary", field = "avg_sale_price", title = "平均售价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };

            t_sys_grid_column_setting pp5 = new t_sys_grid_column_setting { flag = "RptNewItemSaleWhSummary", field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };

            t_sys_grid_column_setting pp6 = new t_sys_grid_column_setting { flag = "RptNewItemSaleWhSummary", field = "avg_cost_amt", title = "销售成本", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };

            t_sys_grid_column_setting pp7 = new t_sys_grid_column_setting { flag = "RptNewItemSaleWhSummary", field = "avg_profit_amt", title = "毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };

            t_sys_grid_column_setting pp8 = new t_sys_grid_column_setting { flag = "RptNewItemSaleWhSummary", field = "avg_rate", title = "毛利率", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            #endregion
            OperGrantService operGrantMgr = new OperGrantService();
            // Rights are read on each call through a new OperGrantService. The result is only
            // checked with Contains, so its order and any duplicates make no difference.
            List<PriceGrantType> pgt = operGrantMgr.GetPriceRights(operId);

            // All is tested first and adds every column once, so an operator who also holds
            // SalePrice or Cost gets no duplicate columns.
            if (pgt.Contains(PriceGrantType.All))
            {
                cols.Add(pp2);
                cols.Add(pp4);
                cols.Add(pp5);
                cols.Add(pp6);
                cols.Add(pp7);
                cols.Add(pp8);
            }
            else
            {
                if (pgt.Contains(PriceGrantType.SalePrice))
                {
                    cols.Add(pp2);
                    cols.Add(pp4);
                    cols.Add(pp5);
                }
                // The two rights are independent: holding both adds all six columns, in the same
                // order as All.
                if (pgt.Contains(PriceGrantType.Cost))
                {
                    cols.Add(pp6);
                    cols.Add(pp7);
                    cols.Add(pp8);
                }
            }
        }
    }
}
