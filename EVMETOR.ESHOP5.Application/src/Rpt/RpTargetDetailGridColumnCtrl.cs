/*
 * Extends the grid columns of target-versus-actual reports with up to eight columns: target,
 * achieved, net and completion-rate values for sales and profit amounts. The base class fills cols
 * first, and every new column copies the flag of its first entry, so the base call must leave at
 * least one column or cols[0] throws. A system setting plus the flag prefix decide whether the two
 * net columns are included. The rights list from OperGrantService decides which of the sales and
 * profit groups are appended.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// RptEmpCustPerpareGridColumnCtrl
    /// </summary>
    internal class RpTargetDetailGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first so that cols holds the base column set whose first entry supplies the
            // flag read below.
            base.DealColumnsWithOperRights(operId, cols);

            // The eight column definitions differ only in field, title, formatter and orderIndex,
            // which runs from 3 to 10 in display order. The two completion-rate columns use the
            // get_percent2 formatter instead of amount.
            var colTarget_sale_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "target_sale_amt",
                title = "目标销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            var colSale_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "已完成销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            var colNet_sale_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "net_sale_amt",
                title = "净销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            var colTarget_sale_per = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "target_sale_per",
                title = "销售金额完成率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "get_percent2",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            var colTarget_profit_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "target_profit_amt",
                title = "目标毛利金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            var colProfit_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "已完成毛利金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            var colNet_profit_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "net_profit_amt",
                title = "净毛利金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            var colTarget_profit_per = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "target_profit_per",
                title = "毛利金额完成率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "get_percent2",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            var sysService = new SysSettingService();
            // Net columns need the multi_warehouse setting to equal "1" and a flag beginning with
            // RptWarehouseTarget or RptTargetSellMan. For example, a flag RptTargetSellManDetail
            // with the setting "1" keeps isMultiWh true, while any other prefix or setting value
            // turns it false.
            bool isMultiWh = sysService.GetSystemValByVarId("multi_warehouse", null) == "1";
            if (isMultiWh)
            {
                isMultiWh = cols[0].flag.StartsWith("RptWarehouseTarget") || cols[0].flag.StartsWith("RptTargetSellMan");
            }
            var grantService = new OperGrantService();
            // Rights are looked up by operId on each call, and every check below tests the
            // returned list, so an empty list adds no columns.
            List<PriceGrantType> priceRightsLimit = grantService.GetPriceRights(operId);
            //如果同时具有成本权限和销售权限（高级权限） 增加 目标销售金额、已完成销售金额、净销售金额、销售金额完成率、目标毛利金额、已完成毛利金额、净毛利金额、毛利金额完成率
            if (priceRightsLimit.Contains(PriceGrantType.All))
            {
                // With All, the sales and profit groups are added in orderIndex sequence. The
                // return below keeps the later rights checks from adding the same columns a second
                // time.
                cols.Add(colTarget_sale_amt);
                cols.Add(colSale_amt);
                //若禁用退货、折让和附加并且没有停用分仓时才显示
                if (isMultiWh)
                {
                    cols.Add(colNet_sale_amt);
                }
                cols.Add(colTarget_sale_per);
                cols.Add(colTarget_profit_amt);
                cols.Add(colProfit_amt);
                if (isMultiWh)
                {
                    cols.Add(colNet_profit_amt);
                }
                cols.Add(colTarget_profit_per);
                return;
            }//如果具有销售权限 增加 目标销售金额、已完成销售金额、净销售金额、销售金额完成率
            else if (priceRightsLimit.Contains(PriceGrantType.NatPriceProfitRights))
            {
                // This branch does not return, so an operator holding both NatPriceProfitRights
                // and NatSellPriceProfitRights also passes the next check and receives both
                // groups, sales columns first.
                cols.Add(colTarget_sale_amt);
                cols.Add(colSale_amt);
                //若禁用退货、折让和附加并且没有停用分仓时才显示
                if (isMultiWh)
                {
                    cols.Add(colNet_sale_amt);
                }
                cols.Add(colTarget_sale_per);
            }//如果具有毛利权限 增加 目标毛利金额、已完成毛利金额、净毛利金额、毛利金额完成率
            // This is checked independently of the branch above. With NatSellPriceProfitRights
            // alone and isMultiWh false, only target_profit_amt, profit_amt and target_profit_per
            // are added, leaving orderIndex 9 unused.
            if (priceRightsLimit.Contains(PriceGrantType.NatSellPriceProfitRights))
            {
                cols.Add(colTarget_profit_amt);
                cols.Add(colProfit_amt);
                //若禁用退货、折让和附加并且没有停用分仓时才显示
                if (isMultiWh)
                {
                    cols.Add(colNet_profit_amt);
                }
                cols.Add(colTarget_profit_per);
            }
        }
    }
}
