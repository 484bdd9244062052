/*
 * Builds the detail-grid column list for one operator. After the base class processes cols, five
 * price-related column definitions are created and appended according to the price rights
 * OperGrantService reports for operId. Purchase-side columns (price, sub_amt, tax_amt) and retail
 * columns (sale_price, sale_total) are gated separately, and PriceGrantType.None adds all five.
 * The caller's list is changed in place, and the columns are added only after the base call
 * returns, so the base processing never sees them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货退货单订单的明细列控制
    /// </summary>
    public class RTGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理列表的显示列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            // All five columns share flag RTGrid and an empty operId. Their orderIndex values 12,
            // 13, 15, 16 and 17 fix their relative order; 14 is not used by any column built here.
            var priceCol = new t_sys_grid_column_setting()
            {
                flag = "RTGrid",
                field = "price",
                title = "进价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // Unlike priceCol, this column and the three after it do not set editable, so editable
            // keeps the value the t_sys_grid_column_setting constructor gives it.
            var totalCol = new t_sys_grid_column_setting()
            {
                flag = "RTGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            var taxCol = new t_sys_grid_column_setting()
            {
                flag = "RTGrid",
                field = "tax_amt",
                title = "税额",
                width = 67,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            var salePriceCol = new t_sys_grid_column_setting()
            {
                flag = "RTGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            var saleTotalCol = new t_sys_grid_column_setting()
            {
                flag = "RTGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };


            OperGrantService ser = new OperGrantService();
            // GetPriceRights returns a list, so an operator can hold several rights at once.
            List<PriceGrantType> prgs = ser.GetPriceRights(operId);

            // None is checked first and excludes the other branch. A list holding None plus
            // Purchase or Retail still gets each column exactly once.
            if (prgs.Contains(PriceGrantType.None))
            {
                // In this branch taxCol is appended last, after the retail columns. In the
                // Purchase branch it follows sub_amt instead.
                cols.Add(priceCol);
                cols.Add(totalCol);
                cols.Add(salePriceCol);
                cols.Add(saleTotalCol);
                cols.Add(taxCol);
            }   
            else
            {
                // The Purchase and Retail checks are independent, not exclusive. For [Purchase]
                // cols gains price, sub_amt and tax_amt. For [Retail] it gains sale_price and
                // sale_total. For [Purchase, Retail] it gains all five, with tax_amt third. An
                // empty list adds none of them.
                if (prgs.Contains(PriceGrantType.Purchase))//允许采购价
                {
                    cols.Add(priceCol);
                    cols.Add(totalCol);
                    cols.Add(taxCol);
                }
                if (prgs.Contains(PriceGrantType.Retail))//允许零售价
                {
                    cols.Add(salePriceCol);
                    cols.Add(saleTotalCol);
                }
            }
        }
    }
}
