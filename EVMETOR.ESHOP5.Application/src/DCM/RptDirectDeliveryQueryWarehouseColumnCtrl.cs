/*
 * Adds five amount columns to the warehouse-level transfer summary grid when the operator holds
 * AllPrices or OutStorageAndOutDeliveryPrice. The five columns are outgoing amount, untaxed
 * outgoing amount, incoming amount, untaxed incoming amount and tax. Both rights add the same set,
 * and because the two checks form an else-if chain, each column is added at most once. The
 * definitions are built on each call and appended to the caller's list in place. An operator
 * holding neither right gets the list back unchanged, so no money figures appear in that grid.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 综合调拨单查询全部统计单列定义
    /// </summary>
    public class RptDirectDeliveryQueryWarehouseColumnCtrl : IGridColumnCtrl
    {
       public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
             // All five columns share width 90 and the amount formatter. Their fields match the
             // names summed by the warehouse report service: mo_amt, notax_mo_amt, mi_amt,
             // notax_mi_amt and tax_amt.
             t_sys_grid_column_setting amt = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryWarehouse", field = "mo_amt", title = "调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
             t_sys_grid_column_setting amt1 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryWarehouse", field = "notax_mo_amt", title = "不含税调出金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
             t_sys_grid_column_setting amt2 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryWarehouse", field = "mi_amt", title = "调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
             t_sys_grid_column_setting amt3 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryWarehouse", field = "notax_mi_amt", title = "不含税调入金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
             t_sys_grid_column_setting amt4 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryWarehouse", field = "tax_amt", title = "税额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };

            OperGrantService operSrv = new OperGrantService();
            List<PriceGrantType> privilege = operSrv.GetPriceRights(operId);
            // AllPrices takes precedence, and the else below keeps an operator with both rights
            // from getting duplicate columns.
            if (privilege.Contains(PriceGrantType.AllPrices))
            {
                cols.Add(amt);
                cols.Add(amt1);
                cols.Add(amt2);
                cols.Add(amt3);
                cols.Add(amt4);
            }
            else if (privilege.Contains(PriceGrantType.OutStorageAndOutDeliveryPrice))
            {
                cols.Add(amt);
                cols.Add(amt1);
                cols.Add(amt2);
                cols.Add(amt3);
                cols.Add(amt4);
            }
        }

    }
}
