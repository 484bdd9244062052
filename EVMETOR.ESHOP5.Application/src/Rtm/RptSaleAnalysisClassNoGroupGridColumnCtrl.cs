/*
 * Appends report-grid column settings for the sale analysis grouped by class number to a
 * caller-supplied list, choosing columns from the operator's price rights and a system flag. The
 * single method builds thirteen column descriptors up front, reads the flag through
 * SysSettingService and the rights through OperGrantService, and then adds a subset of the
 * descriptors to the list. Nothing is stored between calls, so each call rebuilds the descriptors
 * and queries both services again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Implements IGridColumnCtrl so the grid layer can ask this class which extra columns to show
    /// for one operator.
    /// </summary>
    public class RptSaleAnalysisClassNoGroupGridColumnCtrl: IGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place and returns nothing; it only appends and never removes or checks
        /// existing entries, so calling it twice on one list adds the same fields twice. A null
        /// cols throws only once a branch actually reaches cols.Add.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // Every descriptor shares the flag RptSaleAnalysisClassNoGroup and an empty operId,
            // and is right aligned with a centred header, sortable, visible and printable; only
            // field, title, width, formatter and orderIndex differ.
            var col1 = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
            var col2 = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
            var col3 = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
            var col4 = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
                orderIndex = 14,
                operId = ""
            };
            // The orderIndex values run 7, 9, 11, 14, then 15 through 23, and stay fixed whatever
            // order the columns are appended in below.
            var colNotTaxAmt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "not_tax_amt",
                title = "不含税金额",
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
                orderIndex = 15,
                operId = ""
            };
            var colTaxAmt = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "tax_amt",
                title = "税额",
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

            // The three share columns (sale_per, stock_cost_per, profit_per) use the percent
            // formatter, and two of them use width 100 where most columns use 80.
            var saleAmtPerCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "sale_per",
                title = "销售金额占比",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            // stock_qty is the only column with the qty formatter, and all of the stock and profit
            // columns are added only in the custom edition.
            var stockQtyCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "stock_qty",
                title = "库存数量",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            var stockCostAmtCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
                orderIndex = 19,
                operId = ""
            };
            var stockCostAmtPerCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "stock_cost_per",
                title = "库存金额占比",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };
            var profitAmtCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
                orderIndex = 21,
                operId = ""
            };
            var profitRateCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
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
                orderIndex = 22,
                operId = ""
            };
            var profitAmtPerCol = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "profit_per",
                title = "毛利占比",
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
                orderIndex = 23,
                operId = ""
            };
            var sysSettingSvr = new Domain.Admin.Implement.SysSettingService();
            // The flag counts as set only for the exact string "1"; null, empty or any other value
            // leaves isCustomEdition false.
            var isCustomEdition = sysSettingSvr.GetSystemValByVarId("ixsavel_customize") == "1";

            var opersvr = new Domain.Admin.Implement.OperGrantService();
            // rights is only queried through Contains, so it may hold several grant types at once,
            // and each of the branches below tests for one of them.
            var rights = opersvr.GetPriceRights(operId);

            // AllShow takes priority: when present, the OnlyQtyShow and SaleOnlyShow checks in the
            // else branch are never reached, even if those grants are also held.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.AllShow))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(colNotTaxAmt);
                cols.Add(colTaxAmt);

                // With AllShow, a custom edition gets all thirteen columns and a standard edition
                // gets the six amount columns, col1 through colTaxAmt.
                if (isCustomEdition)
                {
                    cols.Add(saleAmtPerCol);
                    cols.Add(stockQtyCol);
                    cols.Add(stockCostAmtCol);
                    cols.Add(stockCostAmtPerCol);
                    cols.Add(profitAmtCol);
                    cols.Add(profitRateCol);
                    cols.Add(profitAmtPerCol);
                }
            }
            else
            {
                // Without AllShow, a custom edition always gets the four quantity and share
                // columns first, before any amount column, so the order of the list differs from
                // the AllShow order.
                if (isCustomEdition)
                {
                    cols.Add(saleAmtPerCol);
                    cols.Add(stockQtyCol);
                    cols.Add(stockCostAmtPerCol);
                    cols.Add(profitAmtPerCol);
                }

                // OnlyQtyShow adds the same six amount columns as AllShow. For example, a custom
                // edition holding only OnlyQtyShow ends with 4 + 6 + 2 = 12 columns, lacking only
                // stock_cost_amt.
                if (rights.Contains(Domain.Admin.Contract.PriceGrantType.OnlyQtyShow))
                {
                    cols.Add(col1);
                    cols.Add(col2);
                    cols.Add(col3);
                    cols.Add(col4);
                    cols.Add(colNotTaxAmt);
                    cols.Add(colTaxAmt);

                    // profit_amt and profit_rate appear in this branch but not in the SaleOnlyShow
                    // branch, so these two stay hidden when that grant is held alone.
                    if (isCustomEdition)
                    {
                        cols.Add(profitAmtCol);
                        cols.Add(profitRateCol);
                    }
                }

                // This check is independent of the OnlyQtyShow one, so both can add columns. A
                // custom edition holding both ends with the same thirteen columns as AllShow, with
                // no duplicates because each column sits in only one of these branches.
                if (rights.Contains(Domain.Admin.Contract.PriceGrantType.SaleOnlyShow))
                {
                    if (isCustomEdition)
                    {
                        // stock_cost_amt is the only column this grant adds, and only in the
                        // custom edition; in a standard edition SaleOnlyShow alone adds nothing,
                        // and with no matching grant at all the list is left unchanged.
                        cols.Add(stockCostAmtCol);
                    }
                }
            }

        }
    }
}
