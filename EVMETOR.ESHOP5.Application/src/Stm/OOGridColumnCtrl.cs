/*
 * Adds price-related columns to the OOGrid column list, depending on the operator's price rights.
 * The base handling runs first. Then four column settings are built: price, sub_amt, sale_price
 * and sale_total. The rights are read from OperGrantService, and the allowed settings are appended
 * to the caller's cols list. The method's only effect is that change to cols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class OOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before anything is appended, so the new columns end up after the base result. A
            // null cols throws at the first Add.
            base.DealColumnsWithOperRights(operId, cols);

            // The service is created fresh on each call, and no rights are cached.
            Domain.Admin.Implement.OperGrantService srv = new Domain.Admin.Implement.OperGrantService();

            // Each setting has flag "OOGrid", an empty operId, hidden "0" and isPrint "1". Their
            // orderIndex values are 10, 11, 11 and 13, so sub_amt and sale_price share 11. The
            // order within cols still comes only from the Add calls below.
            t_sys_grid_column_setting colInPrice = new t_sys_grid_column_setting()
            {
                flag = "OOGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting colSubAmt = new t_sys_grid_column_setting()
            {
                flag = "OOGrid",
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
                orderIndex = 11,
                operId = ""
            };
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = "OOGrid",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            t_sys_grid_column_setting colSaleTotal = new t_sys_grid_column_setting()
            {
                flag = "OOGrid",
                field = "sale_total",
                title = "零售价金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // priceRights is only checked with Contains, so what it holds is all that decides
            // which column pairs appear.
            var priceRights = srv.GetPriceRights(operId);
            // ShowAll adds all four columns and bypasses the else branch. That keeps any column
            // from being added twice when narrower rights are granted too.
            if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.ShowAll))
            {
                cols.Add(colInPrice);
                cols.Add(colSubAmt);
                cols.Add(colSalePrice);
                cols.Add(colSaleTotal);
            }
            else
            {
                // Without ShowAll, each right adds its own pair. Granting both gives all four
                // columns in the same order as ShowAll, and granting neither adds no price columns
                // at all.
                if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.ShowInPriceAndSubAmt))
                {
                    cols.Add(colInPrice);
                    cols.Add(colSubAmt);
                }
                if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.ShowSalePriceAndSaleTotal))
                {
                    cols.Add(colSalePrice);
                    cols.Add(colSaleTotal);
                }
            }
        }
    }
}
