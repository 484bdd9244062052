/*
 * Adds the money columns of the branch sales report grid to the caller's column list, choosing
 * them from the operator's price rights. The base DealColumnsWithOperRights runs first on the same
 * list. OperGrantService then supplies the operator's PriceGrantType list, and five column
 * settings are built. Only the columns those grants allow are appended to cols in place, so the
 * caller sees the result in the list it passed in.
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
    public class RptBranchSaleReportGridColumnCtrl : Application.BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs before the additions, so whatever it does to the incoming columns
            // cannot touch the price columns appended below.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService operGrantService = new OperGrantService();

            // The grant list decides which of the five settings built below reach cols; settings
            // that are not added are simply discarded.
            List<PriceGrantType> priceGrants = operGrantService.GetPriceRights(operId);

            // Each new column copies flag from cols[0], so cols must still hold at least one entry
            // after the base call or the indexer throws. orderIndex runs from 3 to 7 across the
            // five settings.
            t_sys_grid_column_setting t___so_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "so_amt",
                title = "销售金额",
                width = 86,
                align="right",
                halign="center",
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

            t_sys_grid_column_setting t_avg_cost_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align="right",
                halign="center",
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

            t_sys_grid_column_setting t_profit_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_profit_amt",
                title = "毛利",
                width = 79,
                align="right",
                halign="center",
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

            // This column is formatted as percent rather than amount, and it is added only under
            // ALL; neither SALE nor COST on its own adds it.
            t_sys_grid_column_setting t_profit_rate = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "profit_rate",
                title = "毛利率",
                width = 79,
                align="right",
                halign="center",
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

            t_sys_grid_column_setting t_netmargin_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "netmargin_amt",
                title = "净利润",
                width = 79,
                align="right",
                halign="center",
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
            
            // ALL adds all five columns and skips the separate checks. Otherwise SALE and COST are
            // tested independently, so an operator with both gets four columns (everything except
            // profit_rate) and an operator with neither gets none.
            if (priceGrants.Contains(PriceGrantType.ALL))
            {
                cols.Add(t___so_amt);
                cols.Add(t_avg_cost_amt);
                cols.Add(t_profit_amt);
                cols.Add(t_profit_rate);
                cols.Add(t_netmargin_amt);
            }
            else
            {
                if (priceGrants.Contains(PriceGrantType.SALE))
                {
                    cols.Add(t___so_amt);
                }
                // Cost rights bring three columns together. A COST-only operator gets
                // avg_cost_amt, avg_profit_amt and netmargin_amt in that Add order, with
                // orderIndex 4, 5 and 7.
                if (priceGrants.Contains(PriceGrantType.COST))
                {
                    cols.Add(t_avg_cost_amt);
                    cols.Add(t_profit_amt);
                    cols.Add(t_netmargin_amt);
                }
            }
        }
    }
}
