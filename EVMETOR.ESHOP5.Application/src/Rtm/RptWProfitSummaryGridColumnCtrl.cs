/*
 * Adds the sales-amount and sales-cost columns to the profit summary grid's column list according
 * to the operator's price rights, after the base class has processed the list. Both column
 * definitions are built on every call, but each is appended to the caller's list only when a
 * matching right is found.
 */
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售利润汇总列管理控制器
    /// </summary>
    public class RptWProfitSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据表格列操作权限处理表格的列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //需要先执行父类的方法
            base.DealColumnsWithOperRights(operId, cols);

            // Column definitions share the same flag; orderIndex 7 here and 8 for cost place sales
            // amount just before cost.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting()//销售金额
            {
                flag = "RptWProfitSummary",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting cost_amt = new t_sys_grid_column_setting()//销售成本
            {
                flag = "RptWProfitSummary",
                field = "cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            //根据操作员价格权限处理列的可见性
            OperGrantService OperGrant = new OperGrantService();
            // Rights are looked up per operator on every call.
            List<PriceGrantType> PriceRights = OperGrant.GetPriceRights(operId);

            // The combined right takes precedence, so the separate checks below are skipped and
            // neither column can be added twice.
            if (PriceRights.Contains(PriceGrantType.SaleAmtAndCostAmt))
            {
                cols.Add(sale_amt);
                cols.Add(cost_amt);
            }
            else
            {
                // These two checks are independent: holding both separate rights adds both
                // columns, cost first in the list; holding neither leaves the list as the base
                // class left it.
                if (PriceRights.Contains(PriceGrantType.CostAmt))
                {   
                    cols.Add(cost_amt);
                }

                if (PriceRights.Contains(PriceGrantType.SaleAmt))
                {
                    cols.Add(sale_amt);
                }
            }

        }

    }
}
