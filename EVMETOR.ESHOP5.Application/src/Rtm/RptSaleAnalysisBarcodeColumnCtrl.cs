/*
 * Builds nine price and amount column definitions for the "RptSaleAnalysisBarcode" grid and
 * appends them to the caller's column list only when the operator's price rights include CostPrice
 * or All. Otherwise the list is returned unchanged. The definitions are created fresh on each
 * call, so nothing is shared between calls. The order in which columns are appended differs from
 * their orderIndex values.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品项统计表列表格式控制
    /// </summary>
    public class RptSaleAnalysisBarcodeColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends to cols in place and never removes or clears entries. operId is used only to
        /// look up price rights, so the same list can gain different columns for different
        /// operators.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All nine definitions share the same settings apart from field, title, width,
            // formatter and orderIndex. Each is right-aligned with a centred header, visible,
            // printable and not sortable, and operId is left empty. Price fields use the "price"
            // formatter and amount fields use "amount".
            var t_sys_grid_column_setting2 = new t_sys_grid_column_setting//零售价
            {
                flag = "RptSaleAnalysisBarcode",
                field = "sale_branch_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };
            // orderIndex values across the nine definitions run 25, 26, 27, 29, 32, 34, 37, 38,
            // 39. The numbers 28, 30, 31, 33, 35 and 36 are not used here.
            var t_sys_grid_column_setting3 = new t_sys_grid_column_setting//原价金额
            {
                flag = "RptSaleAnalysisBarcode",
                field = "ori_sale_amt",
                title = "原价金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 26,
                operId = ""
            };
            var t_sys_grid_column_setting4 = new t_sys_grid_column_setting//实际零售价
            {
                flag = "RptSaleAnalysisBarcode",
                field = "real_sale_price",
                title = "实际零售价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };
            var t_sys_grid_column_setting5 = new t_sys_grid_column_setting//销售金额
            {
                flag = "RptSaleAnalysisBarcode",
                field = "sale_amt",
                title = "销售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };
            var t_sys_grid_column_setting6 = new t_sys_grid_column_setting//退货金额
            {
                flag = "RptSaleAnalysisBarcode",
                field = "ret_amt",
                title = "退货金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };
            var t_sys_grid_column_setting7 = new t_sys_grid_column_setting//赠送金额
            {
                flag = "RptSaleAnalysisBarcode",
                field = "giv_amt",
                title = "赠送金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };
            // This subtotal column is 80 wide, while the other amount columns before it are 100.
            var t_sys_grid_column_setting8 = new t_sys_grid_column_setting//金额小计
            {
                flag = "RptSaleAnalysisBarcode",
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
                orderIndex = 37,
                operId = ""
            };
            // not_tax_amt and tax_amt take orderIndex 38 and 39, right after sum_amt at 37.
            var t_sys_grid_column_setting10 = new t_sys_grid_column_setting//20161012,不含税金额
            {
                flag = "RptSaleAnalysisBarcode",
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
                orderIndex = 38,
                operId = ""
            };
            var t_sys_grid_column_setting11 = new t_sys_grid_column_setting//20161012,税额
            {
                flag = "RptSaleAnalysisBarcode",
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
                orderIndex = 39,
                operId = ""
            };
            // A new OperGrantService is created on every call.
            var or = new OperGrantService();
            List<PriceGrantType> columnsRights = or.GetPriceRights(operId);
            // CostPrice is tested first, so an operator holding both rights takes this branch.
            // Both branches add the identical nine columns in the same order, so the outcome is
            // the same for either right. Any other set of rights adds nothing.
            if (columnsRights.Contains(PriceGrantType.CostPrice))
            {
                // The append order is sale_amt, ori_sale_amt, real_sale_price, ret_amt, giv_amt,
                // sum_amt, sale_branch_price, not_tax_amt, tax_amt. For example, sale_branch_price
                // has orderIndex 25 yet is appended seventh.
                cols.Add(t_sys_grid_column_setting5);
                cols.Add(t_sys_grid_column_setting3);
                cols.Add(t_sys_grid_column_setting4);
                cols.Add(t_sys_grid_column_setting6);
                cols.Add(t_sys_grid_column_setting7);
                cols.Add(t_sys_grid_column_setting8);
                cols.Add(t_sys_grid_column_setting2);
                cols.Add(t_sys_grid_column_setting10);
                cols.Add(t_sys_grid_column_setting11);
            }
            else if (columnsRights.Contains(PriceGrantType.All))
            {
                // This is the same sequence as the CostPrice branch.
                cols.Add(t_sys_grid_column_setting5);
                cols.Add(t_sys_grid_column_setting3);
                cols.Add(t_sys_grid_column_setting4);
                cols.Add(t_sys_grid_column_setting6);
                cols.Add(t_sys_grid_column_setting7);
                cols.Add(t_sys_grid_column_setting8);
                cols.Add(t_sys_grid_column_setting2);
                cols.Add(t_sys_grid_column_setting10);
                cols.Add(t_sys_grid_column_setting11);
            }
        }
    }
}
