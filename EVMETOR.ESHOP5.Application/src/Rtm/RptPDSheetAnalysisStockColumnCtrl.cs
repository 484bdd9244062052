/*
 * Adds the in_price and sale_price columns to the RptPDSheetAnalysisStock grid according to the
 * operator's price rights, after the base class has processed the list. PriceRightMember unlocks
 * both columns; otherwise PriceRightInPrice and PriceRightSale each unlock one.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptPDSheetAnalysisStockColumnCtrl: BaseGridColumnCtrl
    {
        /// <summary>
        /// The base call runs before the two columns are appended, so whatever it does to cols
        /// happens first and never sees in_price or sale_price.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // sortable and checkbox are empty strings here, and the two columns get consecutive
            // orderIndex values 6 and 7.
            var col_price_in = new t_sys_grid_column_setting()
            {
                flag = "RptPDSheetAnalysisStock",
                field = "in_price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = "" };
            var col_sale_price = new t_sys_grid_column_setting
            {
                flag = "RptPDSheetAnalysisStock",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            var operGrantService = new OperGrantService();
            List<PriceGrantType> priceGrantTypes = operGrantService.GetPriceRights(operId);
            // Without PriceRightMember or either of the two other rights, cols stays as the base
            // call left it.
            if (priceGrantTypes.Contains(PriceGrantType.PriceRightMember) == true)//全部零售权限
            {
                cols.Add(col_price_in);//进价
                cols.Add(col_sale_price);//零售价
            }
            else
            {
                // The two checks are independent, so an operator holding both rights gets both
                // columns, the same as a member.
                if (priceGrantTypes.Contains(PriceGrantType.PriceRightInPrice) == true)//采购进价权限
                    cols.Add(col_price_in);//进价

                if (priceGrantTypes.Contains(PriceGrantType.PriceRightSale) == true)//零售权限
                    cols.Add(col_sale_price);//零售价
            }
        }
    }
}
