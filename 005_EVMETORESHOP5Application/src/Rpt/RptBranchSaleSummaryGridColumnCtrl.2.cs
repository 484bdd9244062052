using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Adds the amount, cost and profit columns according to the operator's price rights.
    /// </summary>
    public class RptBranchSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols must hold at least one column, because its flag is copied to each added column. The
        /// base handling runs first, and the new columns are appended after it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var tempColumnsRepo = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            var amtCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            var costCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""

            };

            var profitCol = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_profit_amt",
                title = "销售利润",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // None adds all three columns. Otherwise Amt adds the amount column, and Cost adds
            // both cost and profit. With neither right, none of the three columns is added.
            var rights = tempColumnsRepo.GetPriceRights(operId);
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.None))
            {
                cols.Add(amtCol);
                cols.Add(costCol);
                cols.Add(profitCol);
                return;
            }
            else
            {
                if (rights.Contains(Domain.Admin.Contract.PriceGrantType.Amt))
                {
                    cols.Add(amtCol);
                }
                if (rights.Contains(Domain.Admin.Contract.PriceGrantType.Cost))
                {
                    cols.Add(costCol);
                    cols.Add(profitCol);
                }
            }
            
        }

    }
}
