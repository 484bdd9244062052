/*
 * Adds estimated gross-profit and profit-rate columns to one of several salesperson commission
 * grids when the sale setting RptSalemanProfit is 1. The grid flag given to the constructor sets
 * the flag written into each column and also where the two columns sit in the column order.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManPercentageGridColumnCtrl : IGridColumnCtrl
    {
        private  ISaleSettingService _saleSet;
        private string gridFlag;

        /// <summary>
        /// gridFlag is stored in a field. A null or empty value is replaced by
        /// "RptSaleManPercentageSum" on the first call to DealColumnsWithOperRights and stays
        /// replaced afterwards.
        /// </summary>
        public RptSaleManPercentageGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
            _saleSet = new SaleSettingService();
        }

        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Flags not listed below use positions 8 and 9. The sum grid uses 11 and 12, and the
            // item-detail, brand-sum and class-sum grids use 13 and 14. The rate column always
            // sits one place after the profit column.
            var orderIndex = 8;
            var rateOrderIndex = 9;

            if (string.IsNullOrEmpty(gridFlag)) gridFlag = "RptSaleManPercentageSum";
            switch (gridFlag)
            {
                case "RptSaleManPercentageSum":
                    orderIndex = 11;
                    rateOrderIndex = 12;
                    break;
                case "RptSaleManPercentageItemDetail":
                case "RptSaleManPercentageBrandSum":
                case "RptSaleManPercentageClassSum":
                    orderIndex = 13;
                    rateOrderIndex = 14;
                    break;
            }

            var col_sale_profit = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "profit_amt",
                title = "参考毛利",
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
                orderIndex = orderIndex,
                operId = ""
            };
            var col_sale_profitRate = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "profit_rate",
                title = "参考毛利率",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = rateOrderIndex,
                operId = ""
            };

            // Each column is added only if cols has no column with the same field yet. Repeated
            // calls, or a list that already holds them, therefore produce no duplicates.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                if (!cols.Exists(c => c.field == "profit_amt"))
                    cols.Add(col_sale_profit);

                if (!cols.Exists(c => c.field == "profit_rate"))
                    cols.Add(col_sale_profitRate);
            }
        }
    }
}
