/*
 * Appends price columns to the "SSGrid" retail-sheet line grid, following the same scheme as
 * SOGridColumnCtrl but with seven columns. This grid has no cost-price, cost-amount or
 * untaxed-income columns, so a costPrice grant adds nothing here. The base handling runs first.
 * Then OperGrantService.GetPriceRights decides which columns to add: no adds all seven, and the
 * other grant types add only their own groups.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 零售单单据列表
    /// </summary>
    class SSGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService ogSerivce = new OperGrantService();
            // Here vip_price uses formatter "price" and width 79. The SOGrid version of this
            // column uses "amount" and width 86. Like that one, it starts hidden.
            t_sys_grid_column_setting col27 = new t_sys_grid_column_setting { flag = "SSGrid", field = "vip_price", title = "参考会员价", width = 79, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "1", checkbox = "", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting col30 = new t_sys_grid_column_setting { flag = "SSGrid", field = "orgi_price", title = "原价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting col31 = new t_sys_grid_column_setting { flag = "SSGrid", field = "orgi_amt", title = "原价金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting { flag = "SSGrid", field = "valid_price", title = "单价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting { flag = "SSGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting col6 = new t_sys_grid_column_setting { flag = "SSGrid", field = "sale_price", title = "零售价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting col23 = new t_sys_grid_column_setting { flag = "SSGrid", field = "sale_amt", title = "零售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            //添加查看权限
            List<PriceGrantType> grantTypes = ogSerivce.GetPriceRights(operId);
            // With the grant type no, all seven columns are added in the order col30, col31, col4,
            // col5, col6, col23, col27, and the other grants are not checked.
            if (grantTypes.Contains(PriceGrantType.no))
            {
                cols.Add(col30);
                cols.Add(col31);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
                cols.Add(col23);
                cols.Add(col27);
            }
            else
            {
                // The amt group here has four columns. It has no untaxed-income column, unlike
                // SOGrid.
                if (grantTypes.Contains(PriceGrantType.amt))
                {
                    cols.Add(col30);
                    cols.Add(col31);
                    cols.Add(col4);
                    cols.Add(col5);
                }
                // With rights [salePrice, vipPrice], for example, this branch and the next one add
                // col6, col23 and col27 (three columns) and no amount columns.
                if (grantTypes.Contains(PriceGrantType.salePrice))
                {
                    cols.Add(col6);
                    cols.Add(col23);
                }
                if (grantTypes.Contains(PriceGrantType.vipPrice))
                {
                    cols.Add(col27);
                }
            }



        }

    }
}
