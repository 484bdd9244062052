/*
 * Adds the three transfer amount columns (outgoing cost, outgoing amount and incoming amount) to
 * the item-level report grid's column list, but only for an operator whose price rights allow
 * them. The column definitions are built on each call. The operator's price rights come from
 * OperGrantService, and the caller's list is extended in place. An operator holding neither
 * AllPrices nor OutStorageAndOutDeliveryPrice gets the list back unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;


namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调拨毛利分析(单品)，列表字段定义（权限控制）
    /// </summary>
    public class RptDeliveryProfitItemColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This grid uses orderIndex values 10, 11 and 15, while the category-level grid uses
            // 5, 6 and 10 for the same three fields.
            t_sys_grid_column_setting mo_costamt = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitBrand", field = "mo_costamt", title = "调出成本", width=90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting mo_amt = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitBrand", field = "mo_amt", title = "调出金额", width=90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting mi_amt = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitBrand", field = "mi_amt", title = "调入金额", width=90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };

            OperGrantService operSrv = new OperGrantService();
            List<PriceGrantType> privilege = operSrv.GetPriceRights(operId);
            if (privilege.Contains(PriceGrantType.AllPrices))
            {
                cols.Add(mo_costamt);
                cols.Add(mo_amt);
                cols.Add(mi_amt);
                // The early return stops the following check from appending duplicates when the
                // operator holds both rights.
                return;
            }
            // Holding only the transfer-out right is enough to show the cost and both amount
            // columns.
            if (privilege.Contains(PriceGrantType.OutStorageAndOutDeliveryPrice))
            {
                cols.Add(mo_costamt);
                cols.Add(mo_amt);
                cols.Add(mi_amt);
            }

        }
    }
}
