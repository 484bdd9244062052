/*
 * Adds the price and amount columns of the per-branch item sales grid, but only for operators
 * allowed to see retail prices. BaseGridColumnCtrl's version runs first. This override then builds
 * seven column settings and appends them to the same caller-owned list in place, choosing by the
 * rights that OperGrantService.GetPriceRights returns for the operator. An operator without full
 * or retail price rights gets none of the seven.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// <seealso cref="RptTrySaleQueryItemSummaryIncludeBranchGridColumnCtrl"/>
    /// </summary>
    public class RptTrySaleQueryItemSummaryIncludeBranchGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// All seven settings share the flag RptTrySaleQueryItemSummaryIncludeBranch and carry an
        /// orderIndex (4, 5, 8, 10, 18, 19, 21) that places them among the grid's other columns.
        /// Only source_price is sortable. The two prices use the price formatter and the five
        /// amounts use the amount formatter.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before the additions, so anything the base appends comes before these seven in
            // the list.
            base.DealColumnsWithOperRights(operId, cols);

            // 原价
            t_sys_grid_column_setting sourcePrice = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "source_price",
                title = "原价",
                width = 150,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            // 实际销售价
            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "sale_price",
                title = "实际销售价",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            // 销售金额
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = 8,
                operId = ""
            };

            // 退货金额
            t_sys_grid_column_setting returnAmt = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "ret_amt",
                title = "退货金额",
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
                orderIndex = 10,
                operId = ""
            };
            // 赠送金额
            t_sys_grid_column_setting givAmt = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "giv_amt",
                title = "赠送金额",
                width = 110,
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
            // 让利金额
            t_sys_grid_column_setting dctAmt = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "dct_amt",
                title = "让利金额",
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
                orderIndex = 19,
                operId = ""
            };
            // 金额小计
            t_sys_grid_column_setting sumAmt = new t_sys_grid_column_setting
            {
                flag = "RptTrySaleQueryItemSummaryIncludeBranch",
                field = "sum_amt",
                title = "金额小计",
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
                orderIndex = 21,
                operId = ""
            };

            // Rights are fetched once per call, after all seven settings exist; operId is passed
            // through unchanged.
            OperGrantService og = new OperGrantService();
            // 查出该操作员有价格相关的权限
            List<PriceGrantType> prices = og.GetPriceRights(operId);
            // 如果有【商品零售价 + 零售价】的权限，则添加表格信息，否则隐藏
            if (prices.Contains(PriceGrantType.全部价格权限))
            {
                // With full price rights, all seven columns are appended in orderIndex order.
                cols.Add(sourcePrice);
                cols.Add(salePrice);
                cols.Add(saleAmt);
                cols.Add(returnAmt);
                cols.Add(givAmt);
                cols.Add(dctAmt);
                cols.Add(sumAmt);
                // Returning keeps an operator who holds both full and retail price rights from
                // getting each column twice when the next check also passes.
                return;
            }
            // Retail price rights alone add the same seven columns; with neither right, the list
            // keeps only what the base call left.
            if (prices.Contains(PriceGrantType.零售价价格权限))
            {
                // The two branches add identical columns, so either right on its own shows every
                // price and amount column.
                cols.Add(sourcePrice);
                cols.Add(salePrice);
                cols.Add(saleAmt);
                cols.Add(returnAmt);
                cols.Add(givAmt);
                cols.Add(dctAmt);
                cols.Add(sumAmt);
            }
        }
    }
}
