/*
 * Extends the base grid-column handling for the promotion summary report by adding five money and
 * price columns: source price, sale price, sale amount, discount amount and gift amount. The
 * columns are added only when the operator holds original-price or member-price rights. Their
 * field names match the query aliases, so the grid binds directly to those result columns.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class RptPromotionSumQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, and the price columns are appended after whatever it
            // leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            var rightService = new OperGrantService();
            // Every column here uses the "RptPromotionSumQuery" flag, the amount formatter, is
            // visible and printable, and has an empty operId, so none of them is tied to one
            // operator's saved settings.
            var original_price = new t_sys_grid_column_setting //原价
            {
                flag = "RptPromotionSumQuery",
                field = "source_price",
                title = "原价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            // Despite the variable name, this defines the sale_price column. It shares orderIndex
            // 6 with the source price column.
            var member_price = new t_sys_grid_column_setting //售价
            {
                flag = "RptPromotionSumQuery",
                field = "sale_price",
                title = "售价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // This is bound to sale_money, the signed sales total in which returns count negative.
            var discount_money = new t_sys_grid_column_setting
         {
             flag = "RptPromotionSumQuery",
             field = "sale_money",
             title = "销售金额",
             width = 100,
             align = "right",
             halign = "center",
             formatter = "amount",
             editor = "",
             sortable = "1",
             hidden = "0",
             checkbox = "0",
             isPrint = "1",
             styler = "",
             orderIndex = 7,
             operId = ""
         };
            // This is bound to pre_amt, the discount total that excludes gift rows.
            var assign_money = new t_sys_grid_column_setting
            {
                flag = "RptPromotionSumQuery",
                field = "pre_amt",
                title = "让利金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // This is bound to send_amt, which only gift rows (sell_way 'C') contribute to.
            var send_amt = new t_sys_grid_column_setting
            {
                flag = "RptPromotionSumQuery",
                field = "send_amt",
                title = "赠送金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            

            // Either right is enough to show all five columns. An operator without either right
            // gets none of them, but the query still returns the values.
            var haveRights = rightService.GetPriceRights(operId);
            if (haveRights.Contains(PriceGrantType.OriginalPrice) || haveRights.Contains(PriceGrantType.MemberPrice))
            {
                 // Add appends without checking cols, so a column with the same field already
                 // present would be listed twice.
                 cols.Add(original_price);//原价
                 cols.Add(member_price);//售价
                 cols.Add(discount_money);//销售金额
                 cols.Add(assign_money);//让利金额
                 cols.Add(send_amt);//赠送金额
            }

        }
    }
}
