/*
 * Adds the report's price and amount columns to a grid column list according to the operator's
 * price-viewing rights. After the base class processes the columns, eleven default column settings
 * are built and appended either all together, when the operator has the all-prices right, or in
 * groups, one per granted price type. Columns without a matching right are never added to the
 * list.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBranchStockQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place; the base call runs first, so the price columns are appended
        /// after whatever it leaves in the list.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // The default settings share flag "RptBranchStockQuery", width 80, right alignment and
            // an empty operId; price fields use the "price" formatter and amount fields "amount".
            // Their field names match the report DTO properties, and orderIndex runs 14 to 24 in
            // declaration order, independent of the order of the Add calls below.
            var defaultCostPriceCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "cost_price", title = "成本价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            var defaultCostAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "cost_amt", title = "成本金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            var defaultSalePriceCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "sale_price", title = "售价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            var defaultSaleAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "sale_amt", title = "售价金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var defaultSchemePriceCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "scheme_price", title = "配送价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var defaultSchemeAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "scheme_amt", title = "配送金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            var defaultBasePriceCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "base_price", title = "批发价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var defaultBaseAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "base_amt", title = "批发金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var defaultVipPriceCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "vip_price", title = "会员价", width = 80, align = "right", halign = "center", formatter = "price", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            var defaultVipAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "vip_amt", title = "会员价金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            var defaultNotaxAmtCol = new t_sys_grid_column_setting() { flag = "RptBranchStockQuery", field = "notax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 24, operId = "" };

            //增加权限判断
            OperGrantService grantSrv = new OperGrantService();
            //判断权限
            List<PriceGrantType> listGrantType = grantSrv.GetPriceRights(operId);
            //如果有全部价格查看权限  默认显示所有列
            if (listGrantType.Contains(PriceGrantType.all))
            {
                // With the all right every one of the eleven columns is added and the individual
                // rights are not checked, so no column is added twice.
                cols.Add(defaultCostPriceCol);
                cols.Add(defaultCostAmtCol);
                cols.Add(defaultSalePriceCol);
                cols.Add(defaultSaleAmtCol);
                cols.Add(defaultSchemePriceCol);
                cols.Add(defaultSchemeAmtCol);
                cols.Add(defaultBasePriceCol);
                cols.Add(defaultBaseAmtCol);
                cols.Add(defaultVipPriceCol);
                cols.Add(defaultVipAmtCol);
                cols.Add(defaultNotaxAmtCol);
            }
            else
            {
                //如果有成本价查看权限

                if (listGrantType.Contains(PriceGrantType.cost))
                {
                    // Each right adds its price column followed by its amount column; rights are
                    // checked independently, so an operator holding several gets each group, and
                    // one holding none gets no price columns.
                    cols.Add(defaultCostPriceCol);
                    cols.Add(defaultCostAmtCol);
                }
                //如果有零售价查看权限
                if (listGrantType.Contains(PriceGrantType.sale))
                {
                    // The sale right also brings in the no-tax amount column, so notax_amt appears
                    // only with the all or sale right.
                    cols.Add(defaultSalePriceCol);
                    cols.Add(defaultSaleAmtCol);
                    cols.Add(defaultNotaxAmtCol);
                }
                //如果有配送价查看权限
                if (listGrantType.Contains(PriceGrantType.scheme))
                {
                    // The scheme right adds scheme_price and scheme_amt.
                    cols.Add(defaultSchemePriceCol);
                    cols.Add(defaultSchemeAmtCol);
                }

                //如果有批发价查看权限
                if (listGrantType.Contains(PriceGrantType.billing))
                {
                    // The billing right adds base_price and base_amt.
                    cols.Add(defaultBasePriceCol);
                    cols.Add(defaultBaseAmtCol);
                }
                //如果有会员价查看权限
                if (listGrantType.Contains(PriceGrantType.memeber))
                {
                    // The memeber right adds vip_price and vip_amt.
                    cols.Add(defaultVipPriceCol);
                    cols.Add(defaultVipAmtCol);
                }
            }
        }
    }
}
