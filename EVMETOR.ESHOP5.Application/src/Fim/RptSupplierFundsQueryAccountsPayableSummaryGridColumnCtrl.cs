/*
 * Adds extra amount columns to the grid of the supplier accounts-payable summary report, based on
 * the operator's price rights and two system settings. DealColumnsWithOperRights runs the base
 * handling first. It then calls addColumnSaleRate when the operator has either the full-detail or
 * the sale-only price right; any other right adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 供应商资金-查询供应商账款汇总gridColumn控制类
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 按操作员对数据列表GridColumn进行控制
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="cols">所有栏位集合</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the added columns are appended after whatever the
            // base has done to cols.
            base.DealColumnsWithOperRights(operId, cols);
            var service = new OperGrantService();
            //02-价格授权:（1进价不可见 0,进价,售价,毛利可见） 3，2（进价、毛利不可见）。默认值：1
            var privilege = service.GetPriceRights(operId);
            if (privilege.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.PriceDetailVisible))
            {
                this.addColumnSaleRate(cols);
            }
            else if (privilege.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.PriceOnlySaleVisible))
            {
                this.addColumnSaleRate(cols);
            }
        }

        /// <summary>
        /// 增加 进价金额,库存金额 字段
        /// </summary>
        /// <param name="cols"></param>
        private void addColumnSaleRate(List<t_sys_grid_column_setting> cols)
        {
            ISysSettingService sysSettingService = new SysSettingService();
            bool is_stock_amt_show = sysSettingService.ShowSysVarId("add_sup_stockamt");
            // cols must contain at least one entry. Only the summary report's column set,
            // identified by the first column's flag, gets the extra columns.
            var flag = cols[0].flag;
            if (flag != "RptSupplierFundsQueryAccountsPayableSummary")
            {
                return;
            }
            var stock_amt_col = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "stock_amt",
                title = "库存金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            // The new column's orderIndex is one past the largest existing one. Null indexes never
            // compare greater and the search starts at 0, so the result is at least 1.
            int? orderIndex = 0;
            foreach (var col in cols)
            {
                if (col.orderIndex > orderIndex)
                {
                    orderIndex = col.orderIndex;
                }
            }
            stock_amt_col.orderIndex = ++orderIndex;
            //显示系统参数：库存金额
            if (is_stock_amt_show)
            {
                cols.Add(stock_amt_col);
            }

            bool is_multi_warehouse = sysSettingService.ShowSysVarId("multi_warehouse");
            var avg_cost_amt_col = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "avg_cost_amt",
                title = "进价金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            // The maximum is recomputed after the optional stock column. With a largest existing
            // index of 12, stock_amt gets 13 and avg_cost_amt gets 14, or 13 when stock_amt was
            // not added.
            orderIndex = 0;
            foreach (var col in cols)
            {
                if (col.orderIndex > orderIndex)
                {
                    orderIndex = col.orderIndex;
                }
            }
            avg_cost_amt_col.orderIndex = ++orderIndex;
            // The purchase-cost column appears only when the multi_warehouse setting is on,
            // independently of the add_sup_stockamt setting that controls stock_amt.
            if (is_multi_warehouse)
            {
                cols.Add(avg_cost_amt_col);
            }
        }
    }
}
