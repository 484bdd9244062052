using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///     护航报表--等待到货查询(供应商编码) 列格式化控制器
    /// </summary>
    public class RptReplenishTraceShortColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Adds the retail price column only for operators holding Sale or PriceSale price rights.
        /// Without either right the grid has no price column.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var priceCol = new t_sys_grid_column_setting
            {
                flag = "RptReplenishTrace",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            var operGrantSrv = new OperGrantService(); //操作员权限服务
            List<PriceGrantType> priceGrants = operGrantSrv.GetPriceRights(operId); //获取当前操作员价格权限
            // Because of the else-if, an operator holding both rights still gets the column only
            // once.
            if (priceGrants.Contains(PriceGrantType.Sale))
            {
                cols.Add(priceCol);
            }
            else if (priceGrants.Contains(PriceGrantType.PriceSale))
            {
                cols.Add(priceCol);
            }
        }
    }
}
