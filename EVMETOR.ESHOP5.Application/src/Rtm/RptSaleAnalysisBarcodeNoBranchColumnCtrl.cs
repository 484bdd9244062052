/*
 * Adds nine price and amount columns to a sales-analysis grid, but only for operators whose price
 * rights allow it. The caller's column list is changed in place: columns are only appended, never
 * removed or replaced. The operator's rights come from OperGrantService. If the rights include
 * PriceGrantType.Sale, or otherwise PriceGrantType.Invalid, all nine columns are added; with
 * neither, the list is left unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Implements IGridColumnCtrl by gating the report's money columns on the operator's price
    /// rights.
    /// </summary>
    public class RptSaleAnalysisBarcodeNoBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// operId is used only to look up price rights. cols must be non-null whenever a column is
        /// to be added, since Add is called on it directly.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All nine settings share the same flag, an empty operId, and the flags "0"/"1" for
            // not sortable, visible and printable. Their orderIndex values run from 25 to 39 with
            // gaps. The Add calls below do not follow orderIndex order.
            var sale_branch_price = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "sale_branch_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            var ori_sale_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "ori_sale_amt", title = "原价金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            var real_sale_price = new t_sys_grid_column_setting{ flag="RptSaleAnalysisBarcodeNoBranch", field = "real_sale_price", title = "实际零售价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "" };
            var sale_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 29, operId = "" };
            var ret_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "" };
            var giv_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };
            var sum_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 37, operId = "" };
            var not_tax_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "" };
            var tax_amt = new t_sys_grid_column_setting { flag = "RptSaleAnalysisBarcodeNoBranch", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "" };

            // A new service instance is created on every call; nothing is cached between calls.
            IOperGrantService service = new OperGrantService();
            var priceRights = service.GetPriceRights(operId);
            // Sale is checked first, and the else-if means that an operator holding both Sale and
            // Invalid gets the nine columns once, not twice.
            if (priceRights.Contains(PriceGrantType.Sale))//销售权限，显示金额等
            {
                cols.Add(sale_amt);
                cols.Add(ori_sale_amt);
                cols.Add(real_sale_price);
                cols.Add(ret_amt);
                cols.Add(giv_amt);
                cols.Add(sum_amt);
                cols.Add(sale_branch_price);
                cols.Add(not_tax_amt);
                cols.Add(tax_amt);
            }
            else if (priceRights.Contains(PriceGrantType.Invalid))
            {
                // The Invalid grant yields the same nine columns in the same order. If neither
                // right is present, the method ends without touching cols.
                cols.Add(sale_amt);
                cols.Add(ori_sale_amt);
                cols.Add(real_sale_price);
                cols.Add(ret_amt);
                cols.Add(giv_amt);
                cols.Add(sum_amt);
                cols.Add(sale_branch_price);
                cols.Add(not_tax_amt);
                cols.Add(tax_amt);
            }
        }
    }
}
