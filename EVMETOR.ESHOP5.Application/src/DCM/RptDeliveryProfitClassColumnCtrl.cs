/*
 * Adds the three transfer amount columns (outgoing cost, outgoing amount and incoming amount) to a
 * report grid's column list, but only for an operator whose price rights allow them. The column
 * definitions are built fresh on each call. OperGrantService then supplies the operator's price
 * rights, and the list passed in is extended in place; nothing is returned. An operator holding
 * neither AllPrices nor OutStorageAndOutDeliveryPrice gets the list back unchanged, so these
 * figures never reach that operator's grid.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;


namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调拨毛利分析(类别)，列表字段定义（权限控制）
    /// </summary>
    public class RptDeliveryProfitClassColumnCtrl :IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each definition carries its own orderIndex (5, 6 and 10 here) and the amount
            // formatter, and operId is left empty.
            t_sys_grid_column_setting mo_costamt = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitBrand", field = "mo_costamt", title = "调出成本", width=90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting mo_amt = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitBrand", field = "mo_amt", title = "调出金额", width=90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting mi_amt = new t_sys_grid_column_setting() { flag = "RptDeliveryProfitBrand", field = "mi_amt", title = "调入金额", width=90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };

            OperGrantService operSrv = new OperGrantService();
            List<PriceGrantType> privilege = operSrv.GetPriceRights(operId);
            if (privilege.Contains(PriceGrantType.AllPrices))
            {
                cols.Add(mo_costamt);
                cols.Add(mo_amt);
                cols.Add(mi_amt);
                // Returning here keeps the next check from adding the same three columns a second
                // time when the operator holds both rights.
                return;
            }
            // The transfer-out right alone shows all three columns, including the incoming amount.
            if (privilege.Contains(PriceGrantType.OutStorageAndOutDeliveryPrice))
            {
                cols.Add(mo_costamt);
                cols.Add(mo_amt);
                cols.Add(mi_amt);
            }

        }
    }
}
