using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 退货查询的金额列：有进价权限时加单据金额
    /// </summary>
    public class ROQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            if (new OperGrantService().GetPriceRights(operId).Contains(PriceGrantType.InPrice))
            {
                cols.Add(new t_sys_grid_column_setting { flag = "ROQueryGrid", field = "sheet_amt", title = "单据金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" });
            }
        }
    }
}
