/*
 * Appends columns to the "RptStockInOut" grid list according to three system settings and the
 * operator's price rights. It implements IGridColumnCtrl directly, so no base handling runs before
 * these additions. Component columns are always added, in one of two forms, and the balance and
 * rest quantity columns appear only when their settings are shown. Purchase and sale price columns
 * follow the rights granted.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // t1 to t3 and t_1 to t_3 describe the same three component fields: the first trio is
            // visible and printed, the second hidden and not printed. Exactly one trio is added,
            // chosen by whether TradeVersions equals "A".
            t_sys_grid_column_setting t1 = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "c_item_no", title = "成分款号", width = 110, align = "left", halign = "center", formatter = "", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting t2 = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "c_item_name", title = "成分品名", width = 130, align = "left", halign = "center", formatter = "", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting t3 = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "c_item_subno", title = "成分自编码", width = 110, align = "left", halign = "center", formatter = "", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting t_1 = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "c_item_no", title = "成分款号", width = 110, align = "left", halign = "center", formatter = "", editor = "", sortable = "0", hidden = "1", checkbox = "0", isPrint = "0", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting t_2 = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "c_item_name", title = "成分品名", width = 130, align = "left", halign = "center", formatter = "", editor = "", sortable = "0", hidden = "1", checkbox = "0", isPrint = "0", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting t_3 = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "c_item_subno", title = "成分自编码", width = 110, align = "left", halign = "center", formatter = "", editor = "", sortable = "0", hidden = "1", checkbox = "0", isPrint = "0", styler = "", orderIndex = 8, operId = "" };

            // rest_qty and in_price both use orderIndex 18.
            t_sys_grid_column_setting t_rest = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "rest_qty", title = "结余库存", width = 90, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };

            var priceRights = new OperGrantService().GetPriceRights(operId);
            t_sys_grid_column_setting t_inPrice = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "in_price", title = "单价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting t_inAmt = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "in_amt", title = "单价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting t_salePrice = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "sale_price", title = "售价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            // Three settings are read: TradeVersions picks the component trio,
            // stock_io_detail_rest controls rest_qty, and imFlow_pre_qnty controls balance_qnty.
            var tradeVer = new SysSettingService().GetSystemValByVarId("TradeVersions");
            var showRest = new SysSettingService().ShowSysVarId("stock_io_detail_rest");
            var showSinglePh = new SysSettingService().ShowSysVarId("imFlow_pre_qnty");

            t_sys_grid_column_setting t_balanceQnty = new t_sys_grid_column_setting { flag = "RptStockInOut", field = "balance_qnty", title = "结存数量", width = 90, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "" };

            if (showSinglePh) cols.Add(t_balanceQnty);
            if (tradeVer == "A")
            {
                cols.Add(t1);
                cols.Add(t2);
                cols.Add(t3);
            }
            else
            {
                cols.Add(t_1);
                cols.Add(t_2);
                cols.Add(t_3);
            }

            if (showRest) cols.Add(t_rest);

            // With All, in_price, in_amt and sale_price are added and the method returns at once,
            // so the checks below cannot add them a second time.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(t_inPrice);
                cols.Add(t_inAmt);
                cols.Add(t_salePrice);
                return;
            }
            // Without All, InPrice and SalePrice are checked independently. An operator with both
            // gets all three price columns, one with only SalePrice gets sale_price alone, and one
            // with neither gets none.
            if (priceRights.Contains(PriceGrantType.InPrice))
            {
                cols.Add(t_inPrice);
                cols.Add(t_inAmt);
            }
            if (priceRights.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(t_salePrice);
            }
        }
    }
}
