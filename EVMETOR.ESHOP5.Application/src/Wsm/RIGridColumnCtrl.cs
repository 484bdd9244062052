/*
 * Adds price-related columns to the receipt-detail grid setup according to which prices an
 * operator may see. The override first lets the base class handle the incoming list. It then
 * builds seven "RIGrid" column definitions and appends the subset allowed by the operator's price
 * rights, as returned by OperGrantService. Columns the operator has no right to are never added,
 * so they reach neither the grid nor printing. The list is changed in place and nothing is
 * returned.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    internal class RIGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Callers read the result from the same list they passed in. For an operator with no price
        /// rights, the list stays as the base call left it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any price column is appended, so it sees only the
            // columns already in the list and none of the seven added below.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantService = new OperGrantService();

            // Member price is defined as hidden ("1") and has no editor, so even when granted it
            // starts out hidden. Its isPrint is still "1".
            t_sys_grid_column_setting colVipPrice = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "vip_price",
                title = "参考会员价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            // The purchase-side price and amount columns take orderIndex 17 and 18. These fall
            // between retail price and amount (15, 16) and member price (19).
            t_sys_grid_column_setting colOrgiPrice = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "orgi_price",
                title = "原价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting colOrgiAmt = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "orgi_amt",
                title = "原价金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            // Unit price and amount take orderIndex 8 and 10, the lowest of the seven. The
            // position of entries in cols comes from the order of the Add calls, not from
            // orderIndex.
            t_sys_grid_column_setting colValidPrice = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "valid_price",
                title = "单价",
                width = 79,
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
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting colSubAmt = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "sale_price",
                title = "零售价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting
            {
                flag = "RIGrid",
                field = "sale_amt",
                title = "零售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            // Rights are fetched once per call, after all seven definitions are built. Every
            // definition is created whether or not it is later added.
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);
            // 全部可见 takes precedence over the finer rights: when present, all seven columns are
            // added and the other checks are skipped.
            if (priceRights.Contains(PriceGrantType.全部可见))
            {
                cols.Add(colOrgiPrice);
                cols.Add(colOrgiAmt);
                cols.Add(colValidPrice);
                cols.Add(colSubAmt);
                cols.Add(colSalePrice);
                cols.Add(colSaleAmt);
                cols.Add(colVipPrice);
            }
            else
            {
                // The three remaining checks are independent, so rights combine. For example,
                // rights {进价, 会员价} add orgi_price, orgi_amt, valid_price, sub_amt and vip_price,
                // leaving out sale_price and sale_amt. An empty rights list adds nothing.
                if (priceRights.Contains(PriceGrantType.进价))
                {
                    cols.Add(colOrgiPrice);
                    cols.Add(colOrgiAmt);
                    cols.Add(colValidPrice);
                    cols.Add(colSubAmt);
                }
                if (priceRights.Contains(PriceGrantType.零售价))
                {
                    cols.Add(colSalePrice);
                    cols.Add(colSaleAmt);
                }
                if (priceRights.Contains(PriceGrantType.会员价))
                {
                    cols.Add(colVipPrice);
                }
            }
        }
    }
}
