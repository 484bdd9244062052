/*
 * Adds amount columns to the monthly stock-movement class-analysis grid according to the
 * operator's price rights. The base handler runs first on the column list. Ten amount column
 * settings are then built locally and appended to the same list the caller passed in. The rights
 * returned by OperGrantService decide which ones are appended: isInitPrice appends all ten, and
 * otherwise each of four other grants appends its own group. Nothing is removed from cols here, so
 * an operator with none of these grants keeps only what the base step left.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 进销存分类分析报表列显示控制
    /// </summary>
    public class RptMonthJXCClassAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 设置显示列
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before any amount column is appended, so the base step works on the list
            // without these ten entries.
            base.DealColumnsWithOperRights(operId, cols);

            // The service instance is used only for the price-rights lookup further down.
            OperGrantService sevice = new OperGrantService();

            #region 字段名

            // Each setting is a new object on every call, so entries added to cols are never
            // shared between calls. All of them share right alignment, a centered header, the
            // amount formatter, sortable "1", hidden "0" and isPrint "1". Only field, title, width
            // and orderIndex vary. The orderIndex values differ from the order in which the
            // columns are appended below.
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting
            {
                field = "so_amt",
                title = "批发金额",
                width = 80,
                align = "right",
                halign="center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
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
                orderIndex = 15,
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
                orderIndex = 7,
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
                orderIndex = 10,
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
                orderIndex = 14,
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
                orderIndex = 25,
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
                orderIndex = 21,
                operId = ""
            };


            // The three transfer and other cost columns are 100 wide rather than 80. They also
            // carry the highest orderIndex values in this method, 36 to 38.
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
                orderIndex = 37,
                operId = ""
            };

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
                orderIndex = 36,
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
                orderIndex = 38,
                operId = ""
            };

            #endregion



            // Rights are fetched once per call and only tested with Contains, so a repeated grant
            // in the list changes nothing.
            List<PriceGrantType> priceGrants = sevice.GetPriceRights(operId);

            // isInitPrice outranks the other grants. When it is present, all ten columns are
            // appended and the remaining grants are not checked, so each column is added exactly
            // once.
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
            }
            else
            {
             

                // Without isInitPrice, the four checks below are independent and any combination
                // is possible. For example, rights {isPosPrice, isPiGrant} append pos_amt and then
                // pi_amt, and nothing else.
                if (priceGrants.Contains(PriceGrantType.isPosPrice))
                {
                    //零售金额
                    cols.Add(POSAmt);
                }
                // isSalePrice covers seven columns, including init_amt and avg_cost_amt. None of
                // them appears in another check, so no column can be appended twice.
                if (priceGrants.Contains(PriceGrantType.isSalePrice))
                {
                    cols.Add(OOAmt);
                    cols.Add(CostChangeAmt);
                    cols.Add(moCostAmt);
                    cols.Add(miCostAmt);
                    cols.Add(ooCostAmt);
                    cols.Add(avgCostAmt);
                    cols.Add(initAmt);
                }
                // so_amt depends only on this grant.
                if (priceGrants.Contains(PriceGrantType.isNorPrice))
                {
                    //批发金额
                    cols.Add(saleAmt);
                }
                // pi_amt depends only on this grant.
                if (priceGrants.Contains(PriceGrantType.isPiGrant))
                {
                    //采购金额
                    cols.Add(PiAmt);
                }

            }


        }
    }
}
