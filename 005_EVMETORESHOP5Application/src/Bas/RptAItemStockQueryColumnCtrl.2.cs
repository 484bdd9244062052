using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.Common.Utility;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Sales.Contract;
using EVMETOR.ESHOP5.Domain.Sales.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Adds price and value columns to the report grid according to the operator's price rights.
    /// Without any price right, none of the six columns is added.
    /// </summary>
    public class RptAItemStockQueryColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //成本价 成本额 售价 售价额 批发价 批发额
            string flag = "RptAItemStockQuery";
            // The columns take order indexes 13 to 18: cost, stock amount, sale, sale amount,
            // wholesale, wholesale amount.
            int orderIndexStart = 13;
            int orderIndexAdd = 1;

            // Each field must equal a column alias of the report query for the column to show
            // data.
            t_sys_grid_column_setting costPriceCol = new t_sys_grid_column_setting { flag = flag, field = "cost_price", title = "成本价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndexStart, operId = "" };

            t_sys_grid_column_setting costAmtCol = new t_sys_grid_column_setting { flag = flag, field = "stock_amt", title = "库存金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndexStart + orderIndexAdd * 1, operId = "" };

            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting { flag = flag, field = "sale_price", title = "售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndexStart + orderIndexAdd * 2, operId = "" };

            t_sys_grid_column_setting saleAmtCol = new t_sys_grid_column_setting { flag = flag, field = "stock_sale", title = "售价金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndexStart + orderIndexAdd * 3, operId = "" };

            t_sys_grid_column_setting basePriceCol = new t_sys_grid_column_setting { flag = flag, field = "base_price", title = "批发价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndexStart + orderIndexAdd * 4, operId = "" };

            t_sys_grid_column_setting baseAmtCol = new t_sys_grid_column_setting { flag = flag, field = "stock_base", title = "批发金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = orderIndexStart + orderIndexAdd * 5, operId = "" };

            #region 价格同步上述设置
            OperGrantService operGrantSrv = new OperGrantService();
            // AAAA adds all six and returns early, so the single rights below cannot add
            // duplicates. The other rights combine, and each adds its price column together with
            // its amount column.
            List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId);

            //查看全部权限  
            if (priceGrants.Contains(PriceGrantType.AAAA))
            {
                cols.Add(costPriceCol);
                cols.Add(costAmtCol);
                cols.Add(salePriceCol);
                cols.Add(saleAmtCol);
                cols.Add(basePriceCol);
                cols.Add(baseAmtCol);
                return;
            }

            //查看售价权限  
            if (priceGrants.Contains(PriceGrantType.SXSN))
            {
                cols.Add(salePriceCol);
                cols.Add(saleAmtCol);
            }

            //查看成本价权限  
            if (priceGrants.Contains(PriceGrantType.CBCH))
            {
                cols.Add(costPriceCol);
                cols.Add(costAmtCol);
            }

            //查看批发价权限  
            if (priceGrants.Contains(PriceGrantType.QBJM))
            {
                cols.Add(basePriceCol);
                cols.Add(baseAmtCol);
            }
            #endregion
        }
    }
}
