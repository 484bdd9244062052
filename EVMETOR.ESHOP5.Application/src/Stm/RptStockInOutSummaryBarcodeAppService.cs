/*
 * Configures the barcode-level stock in/out summary report and decides which cost columns its grid
 * shows. The report service fills two hooks of BaseReportAppService: the SQL fragment that totals
 * quantities and amounts, and the default ordering. The grid column control is separate: it
 * receives the caller's column list and appends four cost-related column settings to that same
 * list, but only when the operator holds one of two price grants.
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
    /// 进销存汇总表（条码-前台计算）
    /// </summary>
    public partial class RptStockInOutSummaryBarcodeAppService : BaseReportAppService<RptStockInOutSummaryBarcodeDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Only the four quantity and amount columns are summed; the average price columns are
            // not, and each alias reuses its column name so the totals come back under the same
            // field names as the rows.
            string sql = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(out_amt) AS out_amt,SUM(in_amt) AS in_amt";
            return sql;
        }
        protected override string GetDefaultSort()
        {
            // Sorting by branch, then item, colour and size keeps every colour and size variant of
            // an item together within its branch.
            string strOrderColumn = "branch_no,item_no,color_id,size_id";
            return strOrderColumn;
        }
    }
    public class RptStockInOutSummaryBarcodeGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Builds the settings for inbound and outbound average price and amount first, then adds
        /// them only if the operator's price rights include A成本金额可见 or B成本金额可见不可改; otherwise cols
        /// is returned unchanged.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Averages use the price formatter and amounts the amount formatter; all four are
            // visible and printable, and orderIndex 17, 18, 20 and 21 set their position, leaving
            // 19 unused by this method.
            var in_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "in_avg_price", title = "进项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var in_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "in_amt", title = "进项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var out_avg_price = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "out_avg_price", title = "出项均价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var out_amt = new t_sys_grid_column_setting() { flag = "RptStockInOutSummaryBarcode", field = "out_amt", title = "出项金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            OperGrantService operGrantService = new OperGrantService();
            // Rights are fetched on every call, so the columns reflect the operator's grants at
            // the moment the grid is built.
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // Either grant appends the same four columns in the same order; List.Add does no
            // duplicate check, so calling this twice on one list adds each column twice.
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
