/*
 * Appends the sales-amount, cost and profit columns of the branch sales summary grid to the
 * caller's column list according to the operator's price rights. This happens after the base class
 * has processed the list. Three settings are built, each copying flag from cols[0], and only the
 * permitted ones are added in place.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleSummaryGridColumnCtrl : Application.BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the columns appended below are never seen by the base processing.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService operGrantService = new OperGrantService();

            List<PriceGrantType> priceGrants = operGrantService.GetPriceRights(operId);

            // cols must hold at least one entry here, because flag is read from cols[0]. All three
            // settings set sortable to "1" and use orderIndex 5 to 7.
            t_sys_grid_column_setting t_sale_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align="right",
                halign="center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            t_sys_grid_column_setting t_cost_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align="right",
                halign="center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "",
            };

            // Of the three settings, only this one also sets editable to "1".
            t_sys_grid_column_setting t_profit = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_profit_amt",
                title = "销售利润",
                width = 79,
                align="right",
                halign="center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };
            
            // ALL adds all three columns. Otherwise SALE gives only so_amt, and COST gives cost
            // and profit together. SALE plus COST therefore yields the same three columns as ALL,
            // and no grant yields none.
            if (priceGrants.Contains(PriceGrantType.ALL))
            {
                cols.Add(t_sale_amt);
                cols.Add(t_cost_amt);
                cols.Add(t_profit);
            }
            else
            {
                if (priceGrants.Contains(PriceGrantType.SALE))
                {
                    cols.Add(t_sale_amt);
                }
                if (priceGrants.Contains(PriceGrantType.COST))
                {
                    cols.Add(t_cost_amt);
                    cols.Add(t_profit);
                }
            }
        }
    }
}
