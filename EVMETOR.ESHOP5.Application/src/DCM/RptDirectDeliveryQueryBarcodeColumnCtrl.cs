/*
 * Adds price and amount columns to the barcode transfer query grid according to the operator's
 * price rights. Five column definitions are built, and a subset of them is appended to the
 * caller's list in place. AllPrices adds all five and stops. Otherwise the incoming-price right
 * and the outgoing right are tested independently, so their groups combine: the first adds the
 * purchase price and both purchase-price amounts, and the second adds the outgoing and incoming
 * amounts. An operator with none of these rights gets nothing added.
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
    /// 综合调拨单条码查询单列定义
    /// </summary>
    public class RptDirectDeliveryQueryBarcodeColumnCtrl : IGridColumnCtrl
    {
       public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting amt = new t_sys_grid_column_setting(){ flag="RptDirectDeliveryQueryBarcode",field = "mo_amt",title = "调出金额",width =100,align = "right",halign = "center",formatter = "amount",editor = "",sortable = "1",hidden = "0",checkbox = "0",isPrint = "1",styler = "",orderIndex = 15,operId = ""};
            t_sys_grid_column_setting amt1 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryBarcode", field = "mi_amt", title = "调入金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting price = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryBarcode", field = "item_in_price", title = "进价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting amt2 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryBarcode", field = "mo_inprice_amt", title = "调出进价金额", width = 120, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            t_sys_grid_column_setting amt3 = new t_sys_grid_column_setting() { flag = "RptDirectDeliveryQueryBarcode", field = "mi_inprice_amt", title = "调入进价金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };

            //权限控制
            OperGrantService operSrv = new OperGrantService();
            List<PriceGrantType> privilege = operSrv.GetPriceRights(operId);
            if (privilege.Contains(PriceGrantType.AllPrices))
            {
                cols.Add(amt);
                cols.Add(amt1);
                cols.Add(price);
                cols.Add(amt3);
                // Under AllPrices the purchase-price amounts are appended with mi_inprice_amt
                // ahead of mo_inprice_amt, the reverse of their orderIndex values 21 and 20.
                cols.Add(amt2);
                // Returning here prevents the outgoing-right check below from appending mo_amt and
                // mi_amt a second time.
                return;
            }
            else if(privilege.Contains(PriceGrantType.InStorageAndInDeliveryPrice))
            {
                cols.Add(price);
                cols.Add(amt3);
                cols.Add(amt2);
            }
            // This check is reached for any operator without AllPrices, whether or not the
            // purchase-price columns were added above.
            if (privilege.Contains(PriceGrantType.OutStorageAndOutDeliveryPrice))
            {
                cols.Add(amt);
                cols.Add(amt1);
            }
        }

    }
}
