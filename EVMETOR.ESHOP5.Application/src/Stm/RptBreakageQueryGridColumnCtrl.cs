/*
 * Adds amount and unit price columns to the breakage query grids according to the operator's price
 * rights. The base handling runs first, then the grid flag picks the amount column's position. The
 * rights list from OperGrantService decides which columns are appended. SalePriceShow on its own
 * adds nothing here.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
namespace EVMETOR.ESHOP5.Application.Stm
{
    #region Implementation of MVC
    /// <summary>
    /// 报损单查询-列控制器
    /// </summary>
    public partial class RptBreakageQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Decides the amount column's orderIndex and whether the unit price column is added. It is
        /// also copied into the flag of each added column.
        /// </summary>
        private string gridFlag;

        /// <summary>
        /// 依据权限处理列.
        /// </summary>
        /// <param name="operId">操作员id.</param>
        /// <param name="cols">原始集合</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            //重定义order_index
            int orderIndex = 12;
            // For example, "RptBreakageQuerySumGroup" gives the amount column orderIndex 6.
            // "RptBreakageQueryTop", any other value, or null keeps 12.
            switch (gridFlag)
            {
                case "RptBreakageQuerySum":
                case "RptBreakageQuerySumGroup":
                    orderIndex = 6;
                    break;
                case "RptBreakageQueryTop":
                    orderIndex = 12;
                    break;
                default:
                    break;
            }

            OperGrantService operGrantService = new OperGrantService();
            t_sys_grid_column_setting defaultSubAmtCol = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "sub_amt",
                title = "报损金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = orderIndex,
                operId = string.Empty
            };

            // The unit price column has a fixed orderIndex of 9 and is added only for the
            // "RptBreakageQueryTop" grid.
            var defaultValidPriceCol = new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "valid_price",
                title = "单价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = string.Empty
            };
            List<PriceGrantType> priceGrantList = operGrantService.GetPriceRights(operId);

            // AllShow and PriceShow add the same columns, just in a different order within cols.
            // Without either grant, no amount or price column is added.
            if (priceGrantList.Contains(PriceGrantType.AllShow))
            {
                cols.Add(defaultSubAmtCol);
                if(gridFlag == "RptBreakageQueryTop")
                {
                    cols.Add(defaultValidPriceCol);
                }
            }
            else if (priceGrantList.Contains(PriceGrantType.PriceShow))
            {
                if (gridFlag == "RptBreakageQueryTop")
                {
                    cols.Add(defaultValidPriceCol);
                }

                cols.Add(defaultSubAmtCol);
            }
        }
    }
    #endregion
}
