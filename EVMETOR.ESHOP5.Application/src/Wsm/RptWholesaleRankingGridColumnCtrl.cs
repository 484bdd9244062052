/*
 * Adds the cost-amount and gross-profit columns to a wholesale ranking grid after the base class
 * has processed the column list. The two columns are added only when the operator's price rights
 * include Cost or Gml, and either right adds the same pair. They sit at fixed order positions 12
 * and 13, and both are tagged with the grid flag passed to the constructor.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleRankingGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;

        /// <summary>
        /// With this constructor gridFlag stays null, and that null is written into the flag of
        /// both added columns.
        /// </summary>
        public RptWholesaleRankingGridColumnCtrl()
        { }

        public RptWholesaleRankingGridColumnCtrl(string gridFlag)
        { this.gridFlag = gridFlag; }

        public override void DealColumnsWithOperRights(string operId,
            List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // These fixed indexes place both columns at the same positions in every grid, whatever
            // column order the base step produced.
            int costAmtOrderIndex = 12;
            int gmlOrderIndex = 13;

            OperGrantService operGrantSrv = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantSrv.GetPriceRights(operId);

            t_sys_grid_column_setting costAmtCol = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_amt",
                title = "成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = costAmtOrderIndex,
                operId = ""
            };

            // Unlike the cost column, the profit column is created with sortable set to "0".
            t_sys_grid_column_setting avgAmtCol = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "avg_amt",
                title = "毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = gmlOrderIndex,
                operId = ""
            };

            //有成本价查看权限
            if (priceRights.Contains(PriceGrantType.Cost))
            {
                // Columns are appended to the caller's list in place, and nothing here checks
                // whether they are already present.
                cols.Add(costAmtCol);
                cols.Add(avgAmtCol);
            }
            else
            {
                //只有毛利价查看权限
                if (priceRights.Contains(PriceGrantType.Gml))
                {
                    cols.Add(costAmtCol);
                    cols.Add(avgAmtCol);
                }
            }
        }
    }
}
