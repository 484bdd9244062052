using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 滞销分析（门店、仓库）的价格列：有售价权限加零售价、销售金额，有成本权限加毛利
    /// </summary>
    public class RptBadsaleItemGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // 两个表格共用此控制，列的 flag 取自已有的第一列
            string flag = cols[0].flag;
            List<PriceGrantType> rights = new OperGrantService().GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(new t_sys_grid_column_setting { flag = flag, field = "sale_price", title = "零售价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" });
                cols.Add(new t_sys_grid_column_setting { flag = flag, field = "sale_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 19, operId = "" });
            }
            if (rights.Contains(PriceGrantType.Cost))
            {
                cols.Add(new t_sys_grid_column_setting { flag = flag, field = "profit_amt", title = "毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" });
            }
        }
    }
}
