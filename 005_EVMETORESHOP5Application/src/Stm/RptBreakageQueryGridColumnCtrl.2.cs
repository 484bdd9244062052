using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损单查询
    /// </summary>
    public class RptBreakageQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Picks the column layout. With the default constructor it stays null, so the amount
        /// column keeps orderIndex 12 and the unit price column is never added.
        /// </summary>
        private string gridFlag;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public RptBreakageQueryGridColumnCtrl() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="gridFlag">GRID标识名</param>
        public RptBreakageQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }


        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first; the price-dependent columns are then appended to the same
            // list.
            base.DealColumnsWithOperRights(operId, cols);

            // orderIndex of the amount column: 6 on both sum grids, and 12 on the detail grid or
            // any other flag.
            int count = 12;
            switch (gridFlag)
            {
                
                case "RptBreakageQuerySum":                 
                case "RptBreakageQuerySumGroup":
                     count = 6;
                    break;
                case "RptBreakageQueryTop":
                    count = 12;
                    break;
            }

            OperGrantService operGrantSrv = new OperGrantService();

            var amtCol = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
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
                orderIndex = count,
                operId = "",
            };

            var priceCol = new t_sys_grid_column_setting
            {
                flag = this.gridFlag,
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
                operId = "",
            };

            //获取价格权限
            var priceRights = operGrantSrv.GetPriceRights(operId);
            // Either right adds the amount column, and only the detail grid also gets the unit
            // price at position 9. An operator with neither right gets no amount or price column.
            if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.CostAndSell))//成本、零售价都能查看
            {
                cols.Add(amtCol);

                if (gridFlag == "RptBreakageQueryTop")
                {
                    cols.Add(priceCol);
                }
            }
            else if (priceRights.Contains(Domain.Admin.Contract.PriceGrantType.Other))//仅能查看零售价
            {
                if (gridFlag == "RptBreakageQueryTop")
                {
                    cols.Add(priceCol);
                }
                cols.Add(amtCol);

            }
        }
    }
}
