/*
 * Adds price-dependent columns to the single-item direct delivery report grid according to the
 * operator's price rights. It defines two sale-price total columns and five amount and tax
 * columns, then splits them by grant. Sale gets all seven, Cost gets the five amount columns,
 * PriceSale gets the two sale totals, and Cost with PriceSale gets all seven. Rights are read from
 * OperGrantService on every call, and cols is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///    护航报表-直配单查询(单品) 列格式化控制器
    /// </summary>
    public class RptDirectDeliveryQueryItemColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// The flag is written out as RptDirectDeliveryQueryItem, so nothing here depends on cols
        /// already holding entries.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {

            // The two sale total columns are wider, 110 against 90. They carry orderIndex 21 and
            // 22, after the amount columns at 15 to 20.
            var mosaleTotalCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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

            var misaleTotalCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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
            // Every definition is built whether or not it is added; those not chosen are dropped
            // when the method returns.
            var moAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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
            var notaxMoAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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

            var miAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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
            var notaxMiAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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

            // tax_amt belongs to the Cost group and is never added for PriceSale alone.
            var taxAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDirectDeliveryQueryItem",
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

            var operGrantSrv = new OperGrantService();//操作员权限服务
            List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId);//获取当前操作员价格权限
            // Sale takes precedence: it appends all seven columns and returns at once. An operator
            // who also holds Cost or PriceSale therefore gets no duplicates from the checks below.
            if (priceGrants.Contains(PriceGrantType.Sale)) //零售价授权，可查看所有价格
            {
                cols.Add(mosaleTotalCol);
                cols.Add(misaleTotalCol);
                cols.Add(moAmtCol);
                cols.Add(notaxMoAmtCol);
                cols.Add(miAmtCol);
                cols.Add(notaxMiAmtCol);
                cols.Add(taxAmtCol);
                return;
            }
            // Cost and PriceSale are tested independently rather than with else, so they combine.
            // For example, Cost plus PriceSale adds the five amount columns first and then the two
            // sale totals. That gives seven columns, but in a different list order than for Sale.
            if (priceGrants.Contains(PriceGrantType.Cost))
            {
                cols.Add(moAmtCol);
                cols.Add(notaxMoAmtCol);
                cols.Add(miAmtCol);
                cols.Add(notaxMiAmtCol);
                cols.Add(taxAmtCol);
            }
            // PriceSale alone exposes only mosale_total and misale_total; the amount, untaxed
            // amount and tax columns stay absent.
            if (priceGrants.Contains(PriceGrantType.PriceSale))
            {
                cols.Add(mosaleTotalCol);
                cols.Add(misaleTotalCol);
            }

        }
    }
}
