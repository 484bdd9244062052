/*
 * Appends the price and valuation columns of the item stock grid according to the operator's price
 * rights. Six column settings are built, the operator's rights are loaded from OperGrantService,
 * and matching pairs of a price column and its amount column are added to the caller's list. Each
 * price shares one right with its amount, so the two always appear together. The method only
 * appends, and columns already in the list are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptAItemStockQueryColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The flag ties every added setting to this report's grid.
            string flag = "RptAItemStockQuery";

            #region 定义列

            // The orderIndex values 13 to 18 put the price columns in one fixed block. In the
            // full-rights branch they are also added in this order, starting with cost.
            int costIndex = 13;
            int stockAmtIndex = 14;
            int salePriceIndex = 15;
            int stockSaleIndex = 16;
            int basePriceIndex = 17;
            int stockBaseIndex = 18;


            string sortable = "1";
            // All six columns are visible, printable and sortable, and they have an empty operId.
            t_sys_grid_column_setting costPriceCol = new t_sys_grid_column_setting { flag = flag, field = "cost_price", title = "成本价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = sortable, hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = costIndex, operId = "" };
            t_sys_grid_column_setting stockAmtCol = new t_sys_grid_column_setting { flag = flag, field = "stock_amt", title = "库存金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = sortable, hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = stockAmtIndex, operId = "" };

            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting { flag = flag, field = "sale_price", title = "售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = sortable, hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = salePriceIndex, operId = "" };
            t_sys_grid_column_setting stockSaleCol = new t_sys_grid_column_setting { flag = flag, field = "stock_sale", title = "售价金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = sortable, hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = stockSaleIndex, operId = "" };

            t_sys_grid_column_setting basePriceCol = new t_sys_grid_column_setting { flag = flag, field = "base_price", title = "批发价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = sortable, hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = basePriceIndex, operId = "" };
            t_sys_grid_column_setting stockBaseCol = new t_sys_grid_column_setting { flag = flag, field = "stock_base", title = "批发金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = sortable, hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = stockBaseIndex, operId = "" };

            #endregion 定义列

            OperGrantService operGrantService = new OperGrantService();
            // The granted price types for this operator decide which of the pairs below are added.
            List<PriceGrantType> setting = operGrantService.GetPriceRights(operId);
            // Full rights add all six columns and return early. Because of that return, a rights
            // list that also names single types cannot add any column twice.
            if (setting.Contains(PriceGrantType.全部))
            { // 可显示全部价格列
                cols.Add(costPriceCol);
                cols.Add(stockAmtCol);
                cols.Add(salePriceCol);
                cols.Add(stockSaleCol);
                cols.Add(basePriceCol);
                cols.Add(stockBaseCol);
                return;
            }
            // Without full rights, each granted type adds its own pair. For example, retail plus
            // wholesale rights add sale_price, stock_sale, base_price and stock_base but no cost
            // columns, and an empty rights list adds nothing.
            if (setting.Contains(PriceGrantType.零售价))
            { // 可显示 售价 和 售价金额
                cols.Add(salePriceCol);
                cols.Add(stockSaleCol);
            }
            if (setting.Contains(PriceGrantType.成本价))
            { // 可显示 成本价 和 库存金额
                cols.Add(costPriceCol);
                cols.Add(stockAmtCol);
            }
            if (setting.Contains(PriceGrantType.批发价))
            { // 可显示 批发价 和 批发金额
                cols.Add(basePriceCol);
                cols.Add(stockBaseCol);
            }
        }
    }
}
