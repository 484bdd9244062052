/*
 * Extends the MMGrid column list for one operator according to that operator's price rights.
 * DealColumnsWithOperRights first lets BaseGridColumnCtrl process the incoming list. It then
 * builds ten fixed t_sys_grid_column_setting objects for price, amount and cost fields and appends
 * the subset chosen by the PriceGrantType values that OperGrantService.GetPriceRights returns. The
 * code here only appends to cols and returns nothing, so the caller sees the result through the
 * list it passed in.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 门码单-明细表，表格列处理类
    /// </summary>
    class MMGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place, and operId is passed unchanged both to the base implementation
        /// and to GetPriceRights.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs before any append, so the price columns land after whatever the
            // base leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService ogGrant = new OperGrantService();
            new SSSetting();

            // Each setting is a new object on every call, so appended columns are never shared
            // between calls. orderIndex runs from 24 to 32 and then jumps to 34 for cost_amt, and
            // operId stays empty on all of them.
            var col17 = new t_sys_grid_column_setting { flag = "MMGrid", field = "orgi_price", title = "原价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            var col22 = new t_sys_grid_column_setting { flag = "MMGrid", field = "orgi_amt", title = "原价金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 25, operId = "" };

            // valid_price uses its own editor, edValPriceNumber, and sub_amt uses edSubAmtNumber.
            // Every other column here uses edNumberFormatSpan.
            var col24 = new t_sys_grid_column_setting { flag = "MMGrid", field = "valid_price", title = "单价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edValPriceNumber", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            var col25 = new t_sys_grid_column_setting { flag = "MMGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 27, operId = "" };

            var col26 = new t_sys_grid_column_setting { flag = "MMGrid", field = "sale_price", title = "零售价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 28, operId = "" };
            var col27 = new t_sys_grid_column_setting { flag = "MMGrid", field = "sale_amt", title = "零售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 29, operId = "" };

            var col28 = new t_sys_grid_column_setting { flag = "MMGrid", field = "send_amt", title = "赠送金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 30, operId = "" };
            // cost_price has isPrint "0", unlike its companion cost_amt, which prints.
            var col30 = new t_sys_grid_column_setting { flag = "MMGrid", field = "cost_price", title = "成本价", width = 79, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "0", styler = "", orderIndex = 31, operId = "" };

            // untaxed_income goes into the list with hidden "1" and isPrint "0", unlike the other
            // columns, which are all visible.
            var col31 = new t_sys_grid_column_setting { flag = "MMGrid", field = "untaxed_income", title = "不含税金额", width = 67, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 32, operId = "" };
            // Cost amount is added only with ALL or the cost-price right.
            var col33_0 = new t_sys_grid_column_setting { flag = "MMGrid", field = "cost_amt", title = "成本金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 34, operId = "" };

            // An operator with ALL gets every column below; otherwise each right adds its own
            // group, and an operator with none of them gets no columns from this method.
            List<PriceGrantType> rights = ogGrant.GetPriceRights(operId);//单价和金额权限
            // ALL overrides the individual checks. With it, all ten columns are added once in
            // orderIndex order, whatever other rights the list also holds.
            if (rights.Contains(PriceGrantType.ALL))
            {
                cols.Add(col17);
                cols.Add(col22);
                cols.Add(col24);
                cols.Add(col25);
                cols.Add(col26);
                cols.Add(col27);
                cols.Add(col28);
                cols.Add(col30);
                cols.Add(col31);
                cols.Add(col33_0);

            }
            else
            {
                // Without ALL, the three checks are independent and add up. For example,
                // LARGE_PRICENAMT plus COST_PRICE appends orgi_price, orgi_amt, valid_price,
                // sub_amt, send_amt, untaxed_income, cost_price and cost_amt, leaving out
                // sale_price and sale_amt. Holding all three individual rights gives the same ten
                // columns as ALL, but in a different list order: send_amt and untaxed_income come
                // before sale_price.
                if (rights.Contains(PriceGrantType.LARGE_PRICENAMT))
                {
                    cols.Add(col17);
                    cols.Add(col22);
                    cols.Add(col24);
                    cols.Add(col25);
                    cols.Add(col28);
                    cols.Add(col31);
                }
                if (rights.Contains(PriceGrantType.SMALL_PRICENAMT))
                {
                    cols.Add(col26);
                    cols.Add(col27);
                }
                // Cost price and cost amount.
                if (rights.Contains(PriceGrantType.COST_PRICE))
                {
                    cols.Add(col30);
                    cols.Add(col33_0);
                }
            }



        }



    }
}
