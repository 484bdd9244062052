/*
 * Extends the base grid-column handling for the customer profit report with two amount columns,
 * so_amt and cost_amt, which are added only when the operator's price rights allow. Both new
 * columns copy the flag of the first existing column, so the list must still hold at least one
 * column after the base call or cols[0] throws.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleProfitCustSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            //新增字段
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "so_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            // orderIndex 6 places cost_amt after so_amt (5); both are right-aligned, printable and
            // formatted as amounts.
            t_sys_grid_column_setting cost_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "cost_amt",
                title = "成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            OperGrantService ogService = new OperGrantService();
            List<PriceGrantType> priceType = ogService.GetPriceRights(operId);
            // isAll grants both columns. Otherwise isSaleAmt and isCostAmt are checked separately,
            // so an operator with neither right gets no amount columns, and a column not granted
            // is built but never added.
            if (priceType.Contains(PriceGrantType.isAll))
            {
                cols.Add(so_amt);
                cols.Add(cost_amt);
            }
            else
            {
                if (priceType.Contains(PriceGrantType.isSaleAmt))
                {
                    cols.Add(so_amt);
                }
                if (priceType.Contains(PriceGrantType.isCostAmt))
                {
                    cols.Add(cost_amt);
                }
            }
        }


    }
}
