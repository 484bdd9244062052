using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Adds the price columns of the class transfer summary grid, and only for operators who hold a
    /// price right.
    /// </summary>
    public class RptTrySummarizeClassColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place. Without a buy-price or sale-price right nothing is appended,
        /// so amounts and tax never reach the grid.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            string flag = "RptTrySummarizeClass";
            // orderIndex fixes where each column sits: 7 and 8 for the out amounts, 10 and 11 for
            // the in amounts, 12 for tax.
            t_sys_grid_column_setting mo_amt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "mo_amt",
                title = "调出金额",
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
                orderIndex = 7,
                operId = ""
            };

            t_sys_grid_column_setting notax_mo_amt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "notax_mo_amt",
                title = "不含税调出金额",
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
                orderIndex = 8,
                operId = ""
            };

            t_sys_grid_column_setting mi_amt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "mi_amt",
                title = "调入金额",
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
                orderIndex = 10,
                operId = ""
            };

            t_sys_grid_column_setting notax_mi_amt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "notax_mi_amt",
                title = "不含税调入金额",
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

            t_sys_grid_column_setting tax_amt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "tax_amt",
                title = "税额",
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
                orderIndex = 12,
                operId = ""
            };

            OperGrantService svr = new OperGrantService();
            // Rights are read once per call for the operator passed in, not for the logged-in
            // session.
            List<PriceGrantType> priceGrants = svr.GetPriceRights(operId);

            // Either right adds the same five columns in the same order. When both are held, the
            // first branch wins and nothing is added twice.
            if (priceGrants.Contains(PriceGrantType.买入价权限))
            {
                cols.Add(mo_amt);
                cols.Add(notax_mo_amt);
                cols.Add(mi_amt);
                cols.Add(notax_mi_amt);
                cols.Add(tax_amt);
            }
            else if(priceGrants.Contains(PriceGrantType.售价权限))
            {
                cols.Add(mo_amt);
                cols.Add(notax_mo_amt);
                cols.Add(mi_amt);
                cols.Add(notax_mi_amt);
                cols.Add(tax_amt);
            }
        }
    }
}
