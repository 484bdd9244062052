/*
 * Adds the inbound and outbound average price and amount columns to the brand-level stock in/out
 * summary grid, but only for operators whose price rights include either of two cost grants. The
 * caller's column list is modified in place and nothing is returned.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 处理品牌人员权限
    /// </summary>
    public class RptStockInOutSummaryBrandGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// All four settings are built up front; none is appended unless the operator's rights
        /// contain A成本金额可见 or B成本金额可见不可改.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each setting carries flag RptStockInOutSummaryBrand, is visible and printable, and
            // takes orderIndex 17, 18, 20 or 21.
            var in_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBrand", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var in_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBrand", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var out_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBrand", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var out_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBrand", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            OperGrantService operGrantService = new OperGrantService();
            // Rights are looked up on every call rather than kept, so a change to an operator's
            // grants applies the next time columns are dealt with.
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // Both grants lead to the same four columns in the same order; a list that already
            // holds them gets second copies, since Add does not check for existing fields.
            if (priceRights.Contains(PriceGrantType.A成本金额可见))
            {
                cols.Add(in_avg_price);
                cols.Add(in_amt);
                cols.Add(out_avg_price);
                cols.Add(out_amt);
            }
            else if (priceRights.Contains(PriceGrantType.B成本金额可见不可改))
            {
                cols.Add(in_avg_price);
                cols.Add(in_amt);
                cols.Add(out_avg_price);
                cols.Add(out_amt);
            }
        }
    }
}
