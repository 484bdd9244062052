/*
 * Adds the money columns of the warehouse sale price analysis grid according to the operator's
 * price rights. After the base class has processed the configured columns, five extra column
 * settings are built with the current grid's flag: sale amount, profit amount, their shares, and
 * profit rate. Which of them are appended depends on the price grant flags returned by
 * OperGrantService.
 */
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWhSalePriceAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// cols must still hold at least one entry after the base call, since cols[0].flag tags the
        /// added columns as belonging to the same grid.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var curFlag = cols[0].flag;

            // orderIndex values 5, 7, 8, 10 and 11 fix where each added column sits among the
            // others. An empty operId keeps the settings from being tied to any operator.
            var saleAmtCol = new t_sys_grid_column_setting
            {
                flag = curFlag,
                field = "sale_amt",
                title = "销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            var profitAmtCol = new t_sys_grid_column_setting
            {
                flag = curFlag,
                field = "avg_profit_amt",
                title = "毛利额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            var saleAmtRateCol = new t_sys_grid_column_setting
            {
                flag = curFlag,
                field = "sale_amt_rate",
                title = "金额占比",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            var profitAmtRateCol = new t_sys_grid_column_setting
            {
                flag = curFlag,
                field = "avg_profit_amt_rate",
                title = "毛利占比",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            var profitRateCol = new t_sys_grid_column_setting
            {
                flag = curFlag,
                field = "profit_rate",
                title = "毛利率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            var operGrantService = new OperGrantService();
            var rightsFlags = operGrantService.GetPriceRights(operId);
            // 全部 grants all five columns. Otherwise 查看销售金额 adds the amount and its share, and
            // 查看销售毛利 adds profit amount, profit share and profit rate.
            if (rightsFlags.Contains(PriceGrantType.全部))
            {
                cols.Add(saleAmtCol);
                cols.Add(profitAmtCol);
                cols.Add(saleAmtRateCol);
                cols.Add(profitAmtRateCol);
                cols.Add(profitRateCol);
            }
            else
            {
                // With both flags all five are still added, only in a different list order. With
                // neither, the grid gets no money columns.
                if (rightsFlags.Contains(PriceGrantType.查看销售金额))
                {
                    cols.Add(saleAmtCol);
                    cols.Add(saleAmtRateCol);
                }

                if (rightsFlags.Contains(PriceGrantType.查看销售毛利))
                {
                    cols.Add(profitAmtCol);
                    cols.Add(profitAmtRateCol);
                    cols.Add(profitRateCol);
                }
            }
        }
    }
}
