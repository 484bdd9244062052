/*
 * Adds three amount columns (order, arrived and not-arrived amounts) to the purchase order status
 * grid's column list, depending on the price rights that OperGrantService returns for the
 * operator. The caller's list is changed in place. Columns are only appended, never removed. The
 * column objects are built fresh on every call, and their operId is left empty rather than set to
 * the operId passed in.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Has no fields, so every instance behaves the same and the result depends only on operId and
    /// the list passed in.
    /// </summary>
    public class PurOrderStatusGridColumnCtrl: IGridColumnCtrl
    {
        #region IGridColumnCtrl 成员

        /// <summary>
        /// The three amount columns are added only when the operator's price rights include All or
        /// Pur. Otherwise they are absent from cols and cannot be shown.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex values 9, 11 and 13 place the amount columns between the other grid
            // columns.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting
            {
                flag = "PurOrderStatus",
                field = "order_amt",
                title = "采购金额",
                width = 80,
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



            // Same settings as the order amount column except for the field, the title and
            // orderIndex 11.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "PurOrderStatus",
                field = "real_amt",
                title = "到货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,

                operId = ""
            };

            // The not-arrived amount column, identical to the two before it apart from the field,
            // the title and orderIndex 13.
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "PurOrderStatus",
                field = "unreal_amt",
                title = "未到货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,

                operId = ""
            };
            // Both branches add the same three columns. Other price grant types add nothing.
            var operGrantSrv = new OperGrantService();
            //需要处理 price_rights
            var priceGrant = operGrantSrv.GetPriceRights(operId);
            //如果是all，那么所有的功能都需要显示；否则只有与operId对应的栏位才显示
            if (priceGrant.Contains(PriceGrantType.All))
            {
                // No check is made for a field already in cols, so calling this twice on the same
                // list appends a second copy of all three columns.
                cols.Add(col);
                cols.Add(col1);
                cols.Add(col2);
            }
            else if (priceGrant.Contains(PriceGrantType.Pur))
            {
                // This branch is reached only when All is absent, so the columns are never added
                // twice in one call.
                cols.Add(col);
                cols.Add(col1);
                cols.Add(col2);
            }
        }

        #endregion
    }
}
