using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 异常交易明细的金额列：有售价权限时加销售金额
    /// </summary>
    public class RptUnusualSaleFlowCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            if (new OperGrantService().GetPriceRights(operId).Contains(PriceGrantType.SalePrice))
            {
                cols.Add(new t_sys_grid_column_setting { flag = "RptUnusualSaleFlow", field = "sale_money", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" });
            }
        }
    }
}
