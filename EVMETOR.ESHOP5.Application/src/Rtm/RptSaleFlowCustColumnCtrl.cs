/*
 * Adds the price and amount columns to a report grid according to the operator's price rights.
 * Eight column settings are built with the flag of the first existing column and order indexes 17
 * to 24. PRICE right adds all eight. Otherwise SALE adds the five sale-side columns and IN adds
 * the three in-side ones, so holding both also adds all eight, and holding neither adds none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售往来明细循环进度表列表列控制器
    /// </summary>
    public class RptSaleFlowCustColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员的“价格权限”处理列，是否显示销售价、金额
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="cols">待处理的列</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //获取flag
            string flag = cols[0].flag;
            //增加列信息
            t_sys_grid_column_setting columnSalePrice = new t_sys_grid_column_setting() { flag = flag, field = "sale_price", title = "销售价格", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            // Each column is right-aligned, visible and printable, and is not sortable. The order
            // indexes run one after another in the order the columns are created.
            t_sys_grid_column_setting columnSaleAmt = new t_sys_grid_column_setting() { flag = flag, field = "sale_amt", title = "销售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting columnSourcePrice = new t_sys_grid_column_setting() { flag = flag, field = "source_price", title = "原价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            t_sys_grid_column_setting columnSourceAmt = new t_sys_grid_column_setting() { flag = flag, field = "source_amt", title = "原价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            t_sys_grid_column_setting columnDiscountAmt = new t_sys_grid_column_setting() { flag = flag, field = "discount_amt", title = "折让金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };

            t_sys_grid_column_setting columnInPrice = new t_sys_grid_column_setting() { flag = flag, field = "in_price", title = "进价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            t_sys_grid_column_setting columnInAmt = new t_sys_grid_column_setting() { flag = flag, field = "in_amt", title = "进价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            // This column binds to the DTO's price field and uses the amount formatter, unlike the
            // other price columns.
            t_sys_grid_column_setting columnPrice = new t_sys_grid_column_setting() { flag = flag, field = "price", title = "档案进阶", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };

            // Created here on each call and not injected, so every call looks the rights up again
            // for the given operator.
            OperGrantService operSrv = new OperGrantService();

            //获取价格字段
            List<PriceGrantType> types = operSrv.GetPriceRights(operId);

            // PRICE covers both groups, which is why the else branch checks SALE and IN
            // separately.
            if (types.Contains(PriceGrantType.PRICE))
            {
                //查看销售及进价相关字段
                cols.Add(columnSalePrice);
                // The columns are appended after the existing ones in the same order as their
                // order indexes.
                cols.Add(columnSaleAmt);
                cols.Add(columnSourcePrice);
                cols.Add(columnSourceAmt);
                cols.Add(columnDiscountAmt);
                cols.Add(columnInPrice);
                cols.Add(columnInAmt);
                cols.Add(columnPrice);
            }
            else
            {
                //有查看销售价格权限
                if (types.Contains(PriceGrantType.SALE))
                {
                    // Sale price, sale amount, original price, original amount and discount amount
                    // come under SALE.
                    cols.Add(columnSalePrice);
                    cols.Add(columnSaleAmt);
                    cols.Add(columnSourcePrice);
                    cols.Add(columnSourceAmt);
                    cols.Add(columnDiscountAmt);
                }
                //有查看进价权限
                if (types.Contains(PriceGrantType.IN))
                {
                    // Purchase price, purchase amount and the price column come under IN.
                    cols.Add(columnInPrice);
                    cols.Add(columnInAmt);
                    cols.Add(columnPrice);
                }
            }
        }

    }
}
