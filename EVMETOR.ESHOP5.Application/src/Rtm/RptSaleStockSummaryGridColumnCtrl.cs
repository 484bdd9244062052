/*
 * Adds cost price, sale price and sale amount columns to the sales and stock summary grid only as
 * far as the operator's price rights allow. The three column definitions are built first, then
 * GetPriceRights decides which of them are appended to cols, which the method changes in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleStockSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理控制权
        /// </summary>
        /// <param name="operId">操作员ID</param>
        /// <param name="cols">冻结列和非冻结列</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the price columns are added only after it has
            // processed the list.
            base.DealColumnsWithOperRights(operId, cols);
            // 成本价
            t_sys_grid_column_setting costPriceCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleStockSummary",
                field = "cost_price",
                title = "成本价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };
            // 售价
            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleStockSummary",
                field = "sale_price",
                title = "售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };
            // 售价金额
            t_sys_grid_column_setting saleAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptSaleStockSummary",
                field = "sale_amt",
                title = "售价金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = "",
            };
            // 根据操作员权限设定处理
            var bll = new OperGrantService();
            var rights = bll.GetPriceRights(operId);
            // All grants every price column; otherwise cost rights add cost_price and sale rights
            // add sale_price together with sale_amt. An operator with only sale rights therefore
            // gets two of the three columns, and one with neither gets none.
            if (rights.Contains(PriceGrantType.All))
            {
                cols.Add(costPriceCol);
                cols.Add(salePriceCol);
                cols.Add(saleAmtCol);
            }
            else
            {
                if (rights.Contains(PriceGrantType.CostRights))
                {
                    cols.Add(costPriceCol);
                }
                if (rights.Contains(PriceGrantType.SaleRights))
                {
                    cols.Add(salePriceCol);
                    cols.Add(saleAmtCol);
                }
            }
        }
    }
}
