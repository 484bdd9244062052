/*
 * Appends five amount and tax columns to an existing report grid column list when the operator has
 * Sale or Cost price rights. The new columns take their flag from the first column already in the
 * list. So when the list arrives empty the method does nothing at all, not even the rights lookup.
 * Rights are fetched from OperGrantService on each call, and cols is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///     护航报表-直配单查询(按小类) 列格式化控制器
    /// </summary>
    public class RptDirectDeliveryQueryClassColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Callers see the result only through cols; no value is returned and no existing column is
        /// removed or changed.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Guards the cols[0] reads below; without it an empty list would throw
            // ArgumentOutOfRangeException when the first column definition is built.
            if (cols.Count > 0)
            {
                // Copying cols[0].flag keeps the added columns under the same grid key as the
                // columns passed in, whatever that key is. For example, if cols[0].flag is X, all
                // five new entries carry flag X.
                var moAmtCol = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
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
                // The orderIndex values 7, 8, 10, 11 and 12 travel with the entries. Add puts the
                // entries at the end of cols in the order they are added, not sorted by
                // orderIndex.
                var notaxMoAmtCol = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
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

                var miAmtCol = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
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
                var notaxMiAmtCol = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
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

                // tax_amt is added under the same grants as the amounts with and without tax, so
                // the three kinds of figure are visible together or not at all.
                var taxAmtCol = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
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

                var operGrantSrv = new OperGrantService();//操作员权限服务
                List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId);//获取当前操作员价格权限
                // Either grant yields the same five columns. Each is added once, because the
                // else-if skips the Cost check when Sale matched. An operator with neither grant
                // keeps only the columns passed in.
                if (priceGrants.Contains(PriceGrantType.Sale)) //零售价授权，可查看所有价格
                {
                    cols.Add(moAmtCol);
                    cols.Add(notaxMoAmtCol);
                    cols.Add(miAmtCol);
                    cols.Add(notaxMiAmtCol);
                    cols.Add(taxAmtCol);
                }
                else if (priceGrants.Contains(PriceGrantType.Cost))
                {
                    cols.Add(moAmtCol);
                    cols.Add(notaxMoAmtCol);
                    cols.Add(miAmtCol);
                    cols.Add(notaxMiAmtCol);
                    cols.Add(taxAmtCol);

                }
            }

        }
    }
}
