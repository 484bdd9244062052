/*
 * Extends the base column handling for the take-out report grid with two price columns, sale_price
 * and sale_amt. After the base handling runs, both columns are built as visible, printable and
 * right-aligned, with order indexes 9 and 10. They are appended to cols only when the operator's
 * price rights include ALL or SALE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTakeOutQueryColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理列是否显示，是由用户定义控制，还是由权限控制
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the two price columns are appended after whatever
            // it leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantService = new OperGrantService();
            t_sys_grid_column_setting priceCol = new t_sys_grid_column_setting
            {
                flag = "RptTakeOutQuery",
                field = "sale_price",
                title = "售价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            t_sys_grid_column_setting amtCol = new t_sys_grid_column_setting
            {
                flag = "RptTakeOutQuery", // -- 功能标识符,
                field = "sale_amt",
                title = "销售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                isPrint = "1",
                checkbox = "0",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            // The operator's price rights decide whether the two columns below are added at all.
            List<PriceGrantType> priceGrants = grantService.GetPriceRights(operId);

            // ALL and SALE both add the same two columns. Any other set of rights leaves both
            // columns out of cols.
            if (priceGrants.Contains(PriceGrantType.ALL))
            {
                cols.Add(priceCol);
                cols.Add(amtCol);
            }
            else if (priceGrants.Contains(PriceGrantType.SALE))
            {
                cols.Add(priceCol);
                cols.Add(amtCol);
            }
        }
    }
}
