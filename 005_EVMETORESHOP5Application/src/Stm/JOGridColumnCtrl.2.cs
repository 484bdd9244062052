using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Adds the price and amount columns to the receipt grid according to the operator's price
    /// rights.
    /// </summary>
    public class JOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, and the price columns are appended after it.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantService = new OperGrantService();
            t_sys_grid_column_setting priceCol = new t_sys_grid_column_setting()//进价列
            {
                flag = "JOGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = "",
            };
            t_sys_grid_column_setting subAmtCol = new t_sys_grid_column_setting()//金额列
            {
                flag = "JOGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };

            t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting()//零售价
            {
                flag = "JOGrid",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };

            var rights = grantService.GetPriceRights(operId);
            // None adds all three columns and returns at once, so other rights in the same list
            // are not checked.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.None))
            {
                cols.Add(priceCol);
                cols.Add(subAmtCol);
                cols.Add(salePriceCol);
                return;
            }
            // The cost price and the amount are added together: an operator who may see the cost
            // price also sees the amount, and without that right sees neither.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.InPrice))
            {
                cols.Add(priceCol);
                cols.Add(subAmtCol);
            }
            // The retail price does not depend on the cost right. With neither right, no price
            // column is added.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.SalePrice))
            {
                cols.Add(salePriceCol);
            }
        }
    }
}
