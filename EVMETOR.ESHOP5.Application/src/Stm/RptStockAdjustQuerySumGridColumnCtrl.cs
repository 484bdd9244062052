/*
 * Extends BaseGridColumnCtrl for the stock adjustment summary grid. After the base processing, it
 * appends three money columns to the column list: out amount, in amount and total amount. They are
 * added only when the operator's price rights allow amounts to be seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockAdjustQuerySumGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, so the three columns are appended after whatever it leaves
            // in cols.
            base.DealColumnsWithOperRights(operId, cols);

            var srv = new OperGrantService();
            // The columns carry orderIndex 6, 8 and 10, are visible and printable, right-aligned
            // and use the amount formatter; operId is empty, so none is tied to an operator.
            var colCsub_amt = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQuerySum",
                field = "Csub_amt",
                title = "出库金额",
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
                orderIndex = 6,
                operId = "",
            };
            var colRsub_amt = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQuerySum",
                field = "Rsub_amt",
                title = "入库金额",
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
                orderIndex = 8,
                operId = "",
            };
            var colsub_amt = new t_sys_grid_column_setting()
            {
                flag = "RptStockAdjustQuerySum",
                field = "sub_amt",
                title = "汇总金额",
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
                orderIndex = 10,
                operId = "",
            };
            // Rights are fetched per operator id from OperGrantService and checked as a collection
            // of PriceGrantType values.
            var rights = srv.GetPriceRights(operId);

            // 金额可见 alone is enough to add all three. Otherwise 成本金额可见 adds the same three columns.
            // With neither right, none of the three is appended and cols keeps only what the base
            // left.
            if (rights.Contains(PriceGrantType.金额可见))
            {
                cols.Add(colCsub_amt);
                cols.Add(colRsub_amt);
                cols.Add(colsub_amt);
                return;

            }
            else
            {
                if (rights.Contains(PriceGrantType.成本金额可见))
                {
                    cols.Add(colCsub_amt);
                    cols.Add(colRsub_amt);
                    cols.Add(colsub_amt);

                }
            }
        }
    }
}
