/*
 * Adds amount columns to the monthly item-summary stock-movement grid according to the operator's
 * price rights. The base handler runs first on the column list. Eleven amount column settings are
 * then built locally and appended to the same list. The rights from OperGrantService decide which
 * are appended: isInitPrice appends all eleven, and otherwise four other grants each append their
 * own group. No column is removed here, so an operator without any of these grants sees only what
 * the base step left in cols.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 进销存按月分析表汇总控制
    /// </summary>
    public class RptMonthJXCItemSumAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 列表显示列控制
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the base step sees the list before any amount column from this method
            // is added.
            base.DealColumnsWithOperRights(operId, cols);

            // Used only to look up the operator's price rights.
            OperGrantService sevice = new OperGrantService();

            #region 字段
            // Every setting is created anew on each call and added by reference to the caller's
            // list. All of them use the amount formatter, right alignment, a centered header and
            // sortable, hidden "0" and printable flags. They differ in field, title, width and
            // orderIndex, and that orderIndex (16 to 40 here) is independent of the order in which
            // they are appended.
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting
            {
                field = "so_amt",
                title = "批发金额",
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

            t_sys_grid_column_setting avgCostAmt = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt",
                title = "销售成本",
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
                orderIndex = 24,
                operId = ""
            };

            t_sys_grid_column_setting initAmt = new t_sys_grid_column_setting
            {
                field = "init_amt",
                title = "期初成本金额",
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

            t_sys_grid_column_setting PiAmt = new t_sys_grid_column_setting
            {
                field = "pi_amt",
                title = "采购金额",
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

            t_sys_grid_column_setting POSAmt = new t_sys_grid_column_setting
            {
                field = "pos_amt",
                title = "pos金额",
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

            t_sys_grid_column_setting CostChangeAmt = new t_sys_grid_column_setting
            {
                field = "cost_change_amt",
                title = "成本调整金额",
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
                orderIndex = 34,
                operId = ""
            };

            t_sys_grid_column_setting OOAmt = new t_sys_grid_column_setting
            {
                field = "oo_amt",
                title = "其它金额",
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
                orderIndex = 30,
                operId = ""
            };

            // Unlike the other columns built here, this one also sets flag to the report name. It
            // is 100 wide and has orderIndex 37.
            t_sys_grid_column_setting piNotTaxAmt = new t_sys_grid_column_setting
            {
                flag = "RptMonthJXCItemSumAnalysis",
                field = "pi_nottax_amt",
                title = "不含税采购金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 37,
                operId = ""
            };

            // The three transfer and other cost columns that follow take orderIndex 38, 39 and 40,
            // the highest in this method.
            t_sys_grid_column_setting moCostAmt = new t_sys_grid_column_setting
            {
                field = "mo_cost_amt",
                title = "调出成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };


            t_sys_grid_column_setting miCostAmt = new t_sys_grid_column_setting
            {
                field = "mi_cost_amt",
                title = "调入成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 39,
                operId = ""
            };

            t_sys_grid_column_setting ooCostAmt = new t_sys_grid_column_setting
            {
                field = "oo_cost_amt",
                title = "其他成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = ""
            };



            #endregion

            // Fetched once and only tested with Contains, so duplicate grants have no effect.
            List<PriceGrantType> priceGrants = sevice.GetPriceRights(operId);

            // With isInitPrice, all eleven columns are appended in one go and the other grants are
            // ignored. The net-of-tax purchase column is included even without isPiGrant.
            if (priceGrants.Contains(PriceGrantType.isInitPrice))
            {
                cols.Add(saleAmt);
                cols.Add(initAmt);
                cols.Add(PiAmt);
                cols.Add(avgCostAmt);
                cols.Add(moCostAmt);
                cols.Add(miCostAmt);
                cols.Add(ooCostAmt);
                cols.Add(POSAmt);
                cols.Add(OOAmt);
                cols.Add(CostChangeAmt);
                // This is the only column that the first branch adds compared with the
                // class-analysis grid.
                cols.Add(piNotTaxAmt);
            }
            else
            {


                // In this branch each grant is checked on its own. For example, rights
                // {isSalePrice, isPiGrant} append the seven cost and other-amount columns, then
                // pi_amt and pi_nottax_amt, giving nine columns.
                if (priceGrants.Contains(PriceGrantType.isPosPrice))
                {
                    //零售金额
                    cols.Add(POSAmt);
                }
                // Cost-related group: the other amounts, cost adjustment, sales cost, the three
                // transfer and other cost columns, and opening cost. None of these appears in
                // another check.
                if (priceGrants.Contains(PriceGrantType.isSalePrice))
                {
                    cols.Add(OOAmt);
                    cols.Add(CostChangeAmt);
                    cols.Add(avgCostAmt);

                    cols.Add(moCostAmt);
                    cols.Add(miCostAmt);
                    cols.Add(ooCostAmt);
                    cols.Add(initAmt);
                }
                // so_amt is tied to this grant alone.
                if (priceGrants.Contains(PriceGrantType.isNorPrice))
                {
                    //批发金额
                    cols.Add(saleAmt);

                }
                // The purchase grant brings in both the tax-inclusive and the net-of-tax purchase
                // columns.
                if (priceGrants.Contains(PriceGrantType.isPiGrant))
                {
                    //采购金额
                    cols.Add(PiAmt);
                    cols.Add(piNotTaxAmt);
                }

            }






        }
    }
}
