/*
 * Describes the row shape of the grouped payment-linked sales summary and adds its average-price
 * grid column when the operator holds a qualifying price right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Property names match the aliases of the grouped SELECT, one row per customer, repayment
    /// status, item, class, brand and supplier.
    /// </summary>
    public class RptGZDetailQuerySumDTO : BaseReportDTO
    {
        public string temp_cust_no { get; set; }
        public string cust_name { get; set; }
        public string repayments_type { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        /// <summary>
        /// Holds AVG of the line prices in the group, not money divided by quantity.
        /// </summary>
        public decimal? sale_price { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string supcust_no { get; set; }
        /// <summary>
        /// Shows the literal '****' instead of a name when suppliers are hidden from the branch.
        /// </summary>
        public string supply_name { get; set; }
    }

    public class RptGZDetailQuerySumGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends the sale_price column at position 7, titled as an average price, only when the
        /// operator holds SaleCost or Cost rights. In all other cases the grid lacks the column.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            Entity.t_sys_grid_column_setting priceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptGZDetailQuerySum",
                field = "sale_price",
                title = "平均单价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            Domain.Admin.Implement.OperGrantService operGrantService = new Domain.Admin.Implement.OperGrantService();
            List<Domain.Admin.Contract.PriceGrantType> list = operGrantService.GetPriceRights(operId);
            Domain.Admin.Implement.SysSettingService sysSettingService = new Domain.Admin.Implement.SysSettingService();

            if (list.Contains(Domain.Admin.Contract.PriceGrantType.SaleCost))
            {
                cols.Add(priceCol);
                return;
            }
            else if (list.Contains(Domain.Admin.Contract.PriceGrantType.Cost))//浏览进价
            {
                cols.Add(priceCol);
                return;
            }
        }
    }  
}
