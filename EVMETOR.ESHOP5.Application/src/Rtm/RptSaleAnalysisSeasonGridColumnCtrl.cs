/*
 * Appends the money-related columns of the season sales analysis grid to a column list, choosing
 * which of them an operator may see from the price rights the grant service reports for that
 * operator. Seven column settings are built first, all with the same report flag, width 80 and
 * right alignment, and the rights list then decides which of them are appended. Columns are only
 * ever added, never removed or reordered, so whatever the caller's list held before the call stays
 * in place.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Holds no state of its own, so each call works only from its two arguments and the price
    /// rights looked up for operId.
    /// </summary>
    public class RptSaleAnalysisSeasonGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据登录员工权限处理列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The orderIndex values used here (7, 9, 11, 13, 16, 18, 19) travel with each setting,
            // so the order in which the settings are appended below does not change them.
            t_sys_grid_column_setting saleAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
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

            t_sys_grid_column_setting retAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "ret_amt",
                title = "退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            t_sys_grid_column_setting givAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "giv_amt",
                title = "赠送金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            t_sys_grid_column_setting sumAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // Stock cost is the one column kept apart from the rest: the All branch leaves it out,
            // and apart from the None case only the Cost check adds it.
            t_sys_grid_column_setting costAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "stock_cost_amt",
                title = "库存金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            t_sys_grid_column_setting profitCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "profit_amt",
                title = "毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // The only setting formatted as a percent rather than an amount, because profit_rate
            // holds a ratio such as 0.2, not money.
            t_sys_grid_column_setting profitRateCol = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisSeason",
                field = "profit_rate",
                title = "毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };

            // A new grant service is created on every call. The rights list is tested only with
            // Contains, so its order and any duplicates in it do not matter.
            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService grantSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            List<EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType> grantTypes = grantSrv.GetPriceRights(operId);
            // None is tested first and overrides every other right. When it is present, all seven
            // columns, stock cost included, are appended. The method then returns before the Cost
            // check, so the stock cost column cannot be added a second time.
            if (grantTypes.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.None))
            {
                cols.Add(saleAmtCol);
                cols.Add(retAmtCol);
                cols.Add(givAmtCol);
                cols.Add(sumAmtCol);
                cols.Add(costAmtCol);
                cols.Add(profitCol);
                cols.Add(profitRateCol);
                return;
            }
            else if (grantTypes.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.All))
            {
                //查看所有价格的权限
                cols.Add(saleAmtCol);
                cols.Add(retAmtCol);
                cols.Add(givAmtCol);
                cols.Add(sumAmtCol);
                cols.Add(profitCol);
                cols.Add(profitRateCol);
            }
            // Runs for every rights list without None, whether or not All matched. All plus Cost
            // gives all seven columns, Cost alone gives only the stock cost column, and a list
            // with none of None, All or Cost appends nothing.
            if (grantTypes.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.Cost))
            {
                // Appended last, after the six All columns when both rights are held.
                cols.Add(costAmtCol);
            }
        }
    }
}
