/*
 * Configures the big-class stock in/out summary report and the cost columns its grid may show. The
 * report service supplies BaseReportAppService with a totals fragment for quantities and amounts
 * and a default ordering by branch alone. The grid column control appends four inbound and
 * outbound price and amount column settings to the caller's list in place, and does so only for
 * operators holding either of two price grants.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存汇总表（大类-前台计算）
    /// </summary>
    public partial class RptStockInOutSummaryBigClassAppService : BaseReportAppService<RptStockInOutSummaryBigClassDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Totals cover inbound and outbound quantity and amount; the average price fields have
            // no SUM, and the aliases keep the original column names.
            string sql = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
            return sql;
        }
        protected override string GetDefaultSort()
        {
            // Only branch_no is used, so rows within one branch keep no defined order unless the
            // caller supplies a sort.
            string strOrderColumn = "branch_no";
            return strOrderColumn;
        }
    }
    /// <summary>
    /// 处理人员权限
    /// </summary>
    public class RptStockInOutSummaryBigClassGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The four settings are always constructed, but they reach cols only when the price rights
        /// contain A成本金额可见 or B成本金额可见不可改; with neither grant the list is left as passed in.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex 17, 18, 20 and 21 position these columns; averages use the price
            // formatter and amounts the amount formatter, all visible and printable.
            var in_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var in_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var out_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var out_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBigClass", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            OperGrantService operGrantService = new OperGrantService();
            // Rights are read afresh on each call, so the added columns follow the operator's
            // current grants.
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // The A grant is checked first, yet both branches add identical columns in identical
            // order; repeated calls on the same list add duplicates because Add does not check.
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
