/*
 * Decides which money, tax, stock and profit columns an operator sees in this report. It combines
 * the operator's price rights from OperGrantService with the ixsavel_customize system setting. It
 * builds fifteen column definitions up front and appends a subset of them to the caller's list.
 * The caller's existing columns are kept, and appended ones follow them in the order of the Add
 * calls. Rows for these columns are carried by RptSaleAnalysisClassDTO, whose property names match
 * each column's field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Adds the money, tax, stock and profit columns to the grid according to the operator's price
    /// rights and the ixsavel_customize setting. The columns are appended to cols in place.
    /// </summary>
    public class RptSaleAnalysisClassColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// All fifteen settings are built on every call even though only some are added; operId is
        /// left empty and flag ties each one to this report.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every setting here shares the same shape: right-aligned values with centred headers,
            // visible, printable, no editor or styler; only field, title, width, formatter,
            // sortable and orderIndex differ.
            t_sys_grid_column_setting setting1 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            // amt is the total that the per ratio in the aggregate SQL divides sale_amt by.
            t_sys_grid_column_setting setting2 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "amt",
                title = "零售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            // orderIndex values skip numbers (7, 8, 10, 12, 15…), leaving room for columns defined
            // elsewhere.
            t_sys_grid_column_setting setting3 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "ret_amt",
                title = "退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            t_sys_grid_column_setting setting4 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "giv_amt",
                title = "赠送金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            // sum_amt is one of the aggregated fields, summed per group like the others.
            t_sys_grid_column_setting setting5 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            // per is a ratio computed in the aggregate SQL as sale_amt / amt, so it uses the
            // percent formatter.
            t_sys_grid_column_setting setting6 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "per",
                title = "折扣率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // Tax-related columns are only added for operators with full or in-store price rights.
            t_sys_grid_column_setting setting7 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "not_tax_amt",
                title = "不含税金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            t_sys_grid_column_setting setting8 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
                field = "tax_amt",
                title = "税额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // From setting9 on, the definitions are the optional customised columns; they are
            // sortable, and the share columns are wider at 100.
            t_sys_grid_column_setting setting9 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 19,
                operId = ""
            };

            // stock_qty is a quantity, so it uses the qty formatter and is treated as price-free
            // in the branches below.
            t_sys_grid_column_setting setting10 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 20,
                operId = ""
            };

            // Stock amount is the one customised column that depends on the cross-store price
            // right when full view is absent.
            t_sys_grid_column_setting setting11 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 21,
                operId = ""
            };

            t_sys_grid_column_setting setting12 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 22,
                operId = ""
            };

            // Profit and profit rate need in-store or full price rights; the profit share column
            // is shown without them.
            t_sys_grid_column_setting setting13 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 23,
                operId = ""
            };

            // profit_rate comes from the aggregate SQL as profit_amt / (sale_amt - ret_amt), or 0
            // when that difference is zero.
            t_sys_grid_column_setting setting14 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 24,
                operId = ""
            };

            t_sys_grid_column_setting setting15 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClass",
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
                orderIndex = 25,
                operId = ""
            };

            #region

            //定制列：
            //销售金额占比
            //库存数量
            //库存金额
            //库存金额占比
            //毛利
            //毛利率
            //毛利占比

            SysSettingService sysSetting = new SysSettingService();
            // The customised columns are enabled only when the setting value is exactly "1"; any
            // other value, including a missing one, disables them.
            bool isCustomize = sysSetting.GetSystemValByVarId("ixsavel_customize", null) == "1";

            #endregion

            OperGrantService operGrant = new OperGrantService();
            // The result is treated as a set of flags; an operator can hold several rights at
            // once, so the checks below are independent apart from the full-view branch.
            List<PriceGrantType> rights = operGrant.GetPriceRights(operId);

            // Full view short-circuits the finer checks and adds every column, so in-store and
            // cross-store rights are not consulted in this branch.
            if (rights.Contains(PriceGrantType.查看全部))
            {
                cols.Add(setting1);
                cols.Add(setting2);
                cols.Add(setting3);
                cols.Add(setting4);
                cols.Add(setting5);
                // setting7 is added before setting6, so the order of Add calls (…15, 17, 16, 18)
                // does not follow orderIndex; the same order is repeated in the in-store branch.
                cols.Add(setting7);//添加不含税金额
                cols.Add(setting6);
                cols.Add(setting8);//添加税额

                //定制列
                if (isCustomize)
                {
                    // With full view and customisation on, all seven customised columns are added.
                    cols.Add(setting9);
                    cols.Add(setting10);
                    cols.Add(setting11);
                    cols.Add(setting12);
                    cols.Add(setting13);
                    cols.Add(setting14);
                    cols.Add(setting15);
                }
            }
            else
            {
                //定制列
                if (isCustomize)
                {
                    // Without full view, the share and stock-quantity columns are added whenever
                    // customisation is on, even for an operator with no price rights; they come
                    // before any money columns.
                    cols.Add(setting9);
                    cols.Add(setting10);
                    cols.Add(setting12);
                    cols.Add(setting15);
                }
                // The in-store right reveals the same eight money and tax columns as full view,
                // plus profit and profit rate when customisation is on.
                if (rights.Contains(PriceGrantType.店内看价))
                {
                    cols.Add(setting1);
                    cols.Add(setting2);
                    cols.Add(setting3);
                    cols.Add(setting4);
                    cols.Add(setting5);
                    cols.Add(setting7);//添加不含税金额
                    cols.Add(setting6);
                    cols.Add(setting8);//添加税额

                    //定制列
                    if (isCustomize)
                    {
                        cols.Add(setting13);
                        cols.Add(setting14);
                    }
                }
                // The cross-store right on its own adds no money columns; it only unlocks stock
                // amount. An operator holding both in-store and cross-store rights ends up with
                // all seven customised columns, in a different order from the full-view branch.
                if (rights.Contains(PriceGrantType.店间看价))
                {
                    //定制列
                    if (isCustomize)
                    {
                        // With no price rights at all and customisation off, nothing is appended
                        // and cols is unchanged.
                        cols.Add(setting11);//库存金额
                    }
                }
            }
        }
    }

    /// <summary>
    /// One report row. Property names match the aliases in the aggregate SQL and the column fields
    /// above, and every numeric value is nullable.
    /// </summary>
    public class RptSaleAnalysisClassDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// Quantity and amount pairs for sales, returns and gifts; the sum_ aggregates are totals
        /// over these.
        /// </summary>
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? ret_qty { get; set; }
        public decimal? ret_amt { get; set; }
        public decimal? giv_qty { get; set; }
        public decimal? giv_amt { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? pre_amt { get; set; }
        public decimal? sum_qty { get; set; }
        public decimal? sum_amt { get; set; }
        public decimal? not_tax_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? amt { get; set; }
        /// <summary>
        /// per is sale_amt divided by amt, or 0 when amt sums to zero.
        /// </summary>
        public decimal? per { get; set; }
        public decimal? chg_amt { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// profit_rate is profit_amt / (sale_amt - ret_amt), or 0 when that difference is zero.
        /// </summary>
        public decimal? profit_rate { get; set; }

        //库存数量
        public decimal? stock_qty { get; set; }
        //库存金额
        public decimal? stock_cost_amt { get; set; }
        //销售金额占比
        public decimal? sale_per { get; set; }
        //毛利占比
        public decimal? profit_per { get; set; }
        //库存金额占比
        public decimal? stock_cost_per { get; set; }
    }
}
