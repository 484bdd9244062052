/*
 * Adds price and amount columns to the retail summary grid (flag RptAItemSaleQuery) according to
 * the price rights granted to the operator. All six column settings are built first, then the
 * operator's rights are read through OperGrantService, and only the permitted columns are appended
 * to the caller's list. The sale-side columns are sale price, sale amount, original price and
 * original amount. The purchase-side columns are purchase price and purchase amount.
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.SqlClient;
using System.Collections.Generic;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 零售汇总表-价格列控制
    /// </summary>
    public class RptAItemSaleQueryColumnCtrl : IGridColumnCtrl
    {

        /// <summary>
        /// Changes cols in place and returns nothing; columns the operator may not see are simply
        /// never added.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {


            // Each call creates fresh settings; operId is left empty, and orderIndex runs from 8
            // to 13 across the six columns in the order they are declared.
            t_sys_grid_column_setting column_5 = new t_sys_grid_column_setting()
            {
                flag = "RptAItemSaleQuery",
                field = "sale_price",
                title = "销售价格",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            t_sys_grid_column_setting column_6 = new t_sys_grid_column_setting()
            {
                flag = "RptAItemSaleQuery",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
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

            t_sys_grid_column_setting column_7 = new t_sys_grid_column_setting()
            {
                flag = "RptAItemSaleQuery",
                field = "source_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            t_sys_grid_column_setting column_8 = new t_sys_grid_column_setting()
            {
                flag = "RptAItemSaleQuery",
                field = "source_amt",
                title = "原价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            t_sys_grid_column_setting column_9 = new t_sys_grid_column_setting()
            {
                flag = "RptAItemSaleQuery",
                field = "in_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            t_sys_grid_column_setting column_10 = new t_sys_grid_column_setting()
            {
                flag = "RptAItemSaleQuery",
                field = "in_amt",
                title = "进价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };


            OperGrantService operGrantService = new OperGrantService();

            // The rights belong to the given operator, so the same grid can get different columns
            // for different operId values.
            List<PriceGrantType> priceGrantTypes = operGrantService.GetPriceRights(operId);

            // OutPrice grants all six columns and returns at once, so the InPrice test below never
            // runs for it.
            if (priceGrantTypes.Contains(PriceGrantType.OutPrice ))
            {

                cols.Add(column_5);
                cols.Add(column_6);
                cols.Add(column_7);
                cols.Add(column_8);
                cols.Add(column_9);
                cols.Add(column_10);
                return;
            }
            else if (priceGrantTypes.Contains(PriceGrantType.SalePrice))
            {
                // Without OutPrice, SalePrice adds only the four sale-side columns.
                cols.Add(column_5);
                cols.Add(column_6);
                cols.Add(column_7);
                cols.Add(column_8);
            }
            // InPrice is tested on its own. With SalePrice as well, all six columns are added;
            // with InPrice alone, only in_price and in_amt; with neither right, nothing is added.
            if (priceGrantTypes.Contains(PriceGrantType.InPrice))
            {
                cols.Add(column_9);
                cols.Add(column_10); 
            }
            
        }
    }
}
