/*
 * Adds the price-bearing columns of the "RptWhDirectDeliveryQueryItem" grid according to the
 * operator's price rights. It builds seven settings: the transfer-out and transfer-in sale-price
 * totals plus the transfer and tax amounts. After reading the operator's PriceGrantType list from
 * OperGrantService, it appends permitted columns to cols without removing anything. MainSupplier
 * gets all seven. Otherwise Branch adds the five transfer and tax columns and BranchWillingly adds
 * the two sale-price totals, and the two rights together also give all seven.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptWhDirectDeliveryQueryItemColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols is modified in place; repeat calls on one list produce duplicate columns because
        /// fresh settings are built each time.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Applied to every created setting so that the columns belong to this grid.
            var flag = "RptWhDirectDeliveryQueryItem";
            // The two sale-price totals are 110 wide, wider than the other amount columns, and use
            // orderIndex 21 and 22, after tax_amt at 20. They therefore display last even though
            // they are added first for MainSupplier.
            var mosale_total = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "mosale_total",
                title = "调出售价汇总金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            var misale_total = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "misale_total",
                title = "调入售价汇总金额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };
            // The five transfer and tax columns share width 90, the "amount" formatter, right
            // alignment and sortable, visible and printable flags; orderIndex 15, 16, 18, 19 and
            // 20 place them.
            var mo_amt = new t_sys_grid_column_setting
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
                orderIndex = 15,
                operId = ""
            };
            var notax_mo_amt = new t_sys_grid_column_setting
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
                orderIndex = 16,
                operId = ""
            };
            var mi_amt = new t_sys_grid_column_setting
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
                orderIndex = 18,
                operId = ""
            };
            var notax_mi_amt = new t_sys_grid_column_setting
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
                orderIndex = 19,
                operId = ""
            };
            var tax_amt = new t_sys_grid_column_setting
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
                orderIndex = 20,
                operId = ""
            };
            //define service
            IOperGrantService opergrantSrv = new OperGrantService();
            // Only MainSupplier, Branch and BranchWillingly in this list affect the outcome.
            List<PriceGrantType> priceTypeList = opergrantSrv.GetPriceRights(operId);
            // MainSupplier short-circuits the other checks, so each of the seven columns is added
            // at most once.
            if (priceTypeList.Contains(PriceGrantType.MainSupplier))
            {
                cols.Add(mosale_total);
                cols.Add(misale_total);
                cols.Add(mo_amt);
                cols.Add(notax_mo_amt);
                cols.Add(mi_amt);
                cols.Add(notax_mi_amt);
                cols.Add(tax_amt);
            }
            else
            {
                // Grants the transfer and tax amounts but neither sale-price total.
                if (priceTypeList.Contains(PriceGrantType.Branch))
                {
                    cols.Add(mo_amt);
                    cols.Add(notax_mo_amt);
                    cols.Add(mi_amt);
                    cols.Add(notax_mi_amt);
                    cols.Add(tax_amt);
                }
                // Grants both sale-price totals together; for example, an operator with
                // BranchWillingly alone gets exactly mosale_total and misale_total.
                if (priceTypeList.Contains(PriceGrantType.BranchWillingly))
                {
                    cols.Add(mosale_total);
                    cols.Add(misale_total);
                }
            }
        }
    }
}
