using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Adds the price and amount columns to the sales-flow grid to match the operator's price
    /// rights. cols is changed in place and nothing is removed from it.
    /// </summary>
    public class RptSaleFlowNoGroupColumnCtrl : IGridColumnCtrl
    {
        #region Implementation of IGridColumnCtrl

        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every column built here carries the RptSaleFlowNoGroup flag and an empty operId.
            // orderIndex places them in the range 8 to 13.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "sale_price",
                title = "销售价格",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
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

            t_sys_grid_column_setting source_price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "source_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            t_sys_grid_column_setting source_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "source_amt",
                title = "原价金额",
                width = 90,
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

            t_sys_grid_column_setting discount_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "discount_amt",
                title = "折让金额",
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

            t_sys_grid_column_setting in_price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "in_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            t_sys_grid_column_setting in_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleFlowNoGroup",
                field = "in_amt",
                title = "进价金额",
                width = 90,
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

            OperGrantService operGrantService = new OperGrantService();
            List<PriceGrantType> list = operGrantService.GetPriceRights(operId);
            // ShowAll adds every column and skips the other checks, so a rights list holding
            // ShowAll plus SaleOnly or InPriceOnly adds no column twice.
            if (list.Contains(PriceGrantType.ShowAll))
            {            
                cols.Add(sale_price);
                cols.Add(sale_amt);
                cols.Add(source_price);
                cols.Add(source_amt);
                cols.Add(discount_amt);
                cols.Add(in_price);
                cols.Add(in_amt);
            }
            else
            {
                // SaleOnly and InPriceOnly are checked separately. An operator holding both gets
                // all seven columns, and one holding neither gets none of them.
                if (list.Contains(PriceGrantType.SaleOnly))
                {
                    // Discount amount goes with the sale columns, so it needs sale rights and not
                    // in-price rights.
                    cols.Add(sale_price); cols.Add(sale_amt);
                    cols.Add(source_price); cols.Add(source_amt);cols.Add(discount_amt);
                }

                if (list.Contains(PriceGrantType.InPriceOnly))
                {
                    // Cost columns are only added when the operator holds ShowAll or InPriceOnly.
                    cols.Add(in_price); cols.Add(in_amt);
                }
            }
        }

        #endregion
    }
}
