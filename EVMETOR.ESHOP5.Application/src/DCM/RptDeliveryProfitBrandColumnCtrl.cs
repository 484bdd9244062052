/*
 * Adds three amount columns (mo_costamt, mo_amt, mi_amt) to a report grid's column list, but only
 * for operators whose price rights include Sale or Cost. The rights are fetched from
 * OperGrantService on every call. Without either grant the list is left as it was.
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
    ///     护航报表-即配货毛利(按商品品牌)列格式化控制器
    /// </summary>
    public class RptDeliveryProfitBrandColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place and returns nothing. The flag is written out as
        /// RptDeliveryProfitBrand rather than copied from existing columns, so the method also
        /// works on an empty list.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {

            // All three definitions share amount formatting, width 90 and right alignment. They
            // carry orderIndex 5, 6 and 10, but Add only appends them to the end of cols.
            var moCostAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBrand",
                field = "mo_costamt",
                title = "调出成本",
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
                orderIndex = 5,
                operId = ""
            };

            var moAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBrand",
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
                orderIndex = 6,
                operId = ""
            };
            var miAmtCol = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBrand",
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
            var operGrantSrv = new OperGrantService();//操作员权限服务
            List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId);//获取当前操作员价格权限
            // Sale and Cost lead to the same three columns, so holding either grant, or both, adds
            // each column once; holding neither adds nothing.
            if (priceGrants.Contains(PriceGrantType.Sale)) //零售价授权，可查看所有价格
            {
                cols.Add(moCostAmtCol);
                cols.Add(moAmtCol);
                cols.Add(miAmtCol);
            }
            else if (priceGrants.Contains(PriceGrantType.Cost))
            {
                cols.Add(moCostAmtCol);
                cols.Add(moAmtCol);
                cols.Add(miAmtCol);

            }
        }
    }
}
