/*
 * Adds the unit price and amount columns to the price-adjustment sheet grid, but only for
 * operators who hold a price-viewing right. The base class handles the column list first. This
 * override then looks up the operator's price rights and appends two column settings to the same
 * list in place, so callers see the result through the list they passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调价管理中EasyUI表格列控制类
    /// </summary>
    public class CSGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理EasyUI表格列
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="cols">表格的列</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs to completion before the two price columns are appended, so
            // that call does not see them in the list.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operService = new OperGrantService();
            // Both settings are built on every call, even when the operator may not see them. Each
            // carries the CSGrid flag and an empty operId, and orderIndex 10 and 11 put price just
            // ahead of sub_amt.
            t_sys_grid_column_setting calPriceG = new t_sys_grid_column_setting()
            {
                flag = "CSGrid",
                field = "price",
                title = "单价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting subAmtG = new t_sys_grid_column_setting()
            {
                flag = "CSGrid",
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
                orderIndex = 11,
                operId = ""
            };

            // Each call creates a new OperGrantService to fetch the rights list that decides the
            // two branches below.
            List<PriceGrantType> operGrantTypes = operService.GetPriceRights(operId);
            //显示进价+金额
            if (operGrantTypes.Contains(PriceGrantType.inPriceShow))
            {
                cols.Add(calPriceG);
                cols.Add(subAmtG);
            }
            //显示金额
            else if (operGrantTypes.Contains(PriceGrantType.amtShow))
            {
                // This branch is reached only without inPriceShow and appends the same pair. For
                // example, rights containing just amtShow still add price and sub_amt. With
                // neither right, the list is left as the base handling produced it.
                cols.Add(calPriceG);
                cols.Add(subAmtG);
            }
        }
    }
}
