using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 毛利分析表的列：当前操作员没有成本、毛利权限时去掉成本与毛利列
    /// </summary>
    internal sealed class RptWProfitAnalysisColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            if (new OperGrantService().GetPriceRights(GlobalContext.Gvar.OperId).Contains(PriceGrantType.Cost))
            {
                return;
            }
            var excols = cols.Where(c => c.field != null && (c.field.Contains("cost") || c.field.Contains("profit"))).ToList();
            foreach (var c in excols)
            {
                cols.Remove(c);
            }
        }
    }
}
