/*
 * Builds the operator-dependent columns of the DIGrid in three stages: the base class rights
 * handling, an optional produce date column driven by system and DI settings, and then price and
 * retail columns chosen from the operator's price rights. All stages append to the caller's list
 * in place, in that order. Price rights come from OperGrantService.GetPriceRights, and
 * PriceOperate overrides the narrower PriceView and SalePriceView rights.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Extends BaseGridColumnCtrl and overrides its rights handling, calling the base version
    /// first.
    /// </summary>
    public class DIGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            // Runs before the price columns are built, so the produce date column, when added,
            // comes earlier in cols than any price column.
            dealColumnsWithHiddenParameter(cols);
            var apSetting = new DISetting();
            var service = new OperGrantService();
            //单价
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "DIGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            //金额
            t_sys_grid_column_setting subAmt = new t_sys_grid_column_setting()
            {
                flag = "DIGrid",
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
                orderIndex=10,
                operId = ""
            };

            //税额
            t_sys_grid_column_setting taxAmt = new t_sys_grid_column_setting()
            {
                flag = "DIGrid",
                field = "tax_amt",
                title = "税额",
                width = 67,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex=18,
                operId = ""
            };

            //零售价
            t_sys_grid_column_setting saleprice = new t_sys_grid_column_setting()
            {
                flag = "DIGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            //零售金额
            t_sys_grid_column_setting saletotal = new t_sys_grid_column_setting()
            {
                flag = "DIGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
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

            // Each of the three rights is checked on its own, not as else-if, so an operator with
            // several rights gets the columns of each, with each column added only once.
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);

            // PriceOperate alone grants all five columns; the two checks below exclude it, so each
            // column is added only once.
            if (priceRights.Contains(PriceGrantType.PriceOperate))
            {
                cols.Add(price);
                cols.Add(taxAmt);
                cols.Add(subAmt);
                cols.Add(saleprice);
                cols.Add(saletotal);
            }
            // For example, rights {PriceView, SalePriceView} without PriceOperate pass this check
            // and the next, giving price, tax_amt, sub_amt, sale_price and sale_total. Rights
            // {PriceView} alone give only the first three.
            if (priceRights.Contains(PriceGrantType.PriceView) && !priceRights.Contains(PriceGrantType.PriceOperate))
            {
                cols.Add(price);
                cols.Add(taxAmt);
                cols.Add(subAmt);
            }
            // SalePriceView adds only the retail price and retail total columns, independent of
            // PriceView.
            if (priceRights.Contains(PriceGrantType.SalePriceView) && !priceRights.Contains(PriceGrantType.PriceOperate))
            {
                cols.Add(saleprice);
                cols.Add(saletotal);
            }
        }

        /// <summary>
        /// Adds a produce date column when item batching is off system-wide but the DI service
        /// reports IgnoreItemBatch as true. The column is added only if cols does not already
        /// contain a matching one.
        /// </summary>
        private void dealColumnsWithHiddenParameter(List<t_sys_grid_column_setting> cols)
        {
            DIAppService appService = new DIAppService();

            SysSettingService sysService = new SysSettingService();
            // Both conditions must hold; with item batching on, or with IgnoreItemBatch false,
            // cols is left unchanged.
            if (sysService.ItemBatch() == false && appService.IgnoreItemBatch == true)
            {
                t_sys_grid_column_setting setting;

                // The probe sets only flag and field, so whether an existing column is found
                // depends on how t_sys_grid_column_setting defines equality. The probe and the new
                // column both use the flag PIGrid.
                if (!cols.Contains(new t_sys_grid_column_setting() { flag = "PIGrid", field = "produce_date" }))
                {
                    setting = new t_sys_grid_column_setting()
                    {
                        flag = "PIGrid",
                        field = "produce_date",
                        title = "生产日期",
                        width = 120,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "edProduceDate",
                        editable = "1",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 15,
                        operId = ""
                    };

                    cols.Add(setting);
                }
            }
        }
    }
}
