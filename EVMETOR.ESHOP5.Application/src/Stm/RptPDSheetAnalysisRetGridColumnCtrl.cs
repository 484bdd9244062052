/*
 * Runs the base class's column handling first, then adds the sale price and stocktake amount
 * columns to the "RptPDSheetAnalysisDet" grid. The two columns are added only when the operator's
 * price rights include All or SalePrice.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisRetGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var priceRights = new OperGrantService().GetPriceRights(operId);

            var t_sale_price = new ESHOP5.Entity.t_sys_grid_column_setting { flag = "RptPDSheetAnalysisDet", field = "sale_price", title = "售价", width = 75, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var t_check_amt = new ESHOP5.Entity.t_sys_grid_column_setting { flag = "RptPDSheetAnalysisDet", field = "check_amt", title = "盘点金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            // Both branches add the same two columns, so an operator with only InPrice rights, or
            // no price rights, sees neither column.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(t_sale_price);
                cols.Add(t_check_amt);
            }
            else if (priceRights.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(t_sale_price);
                cols.Add(t_check_amt);
            }
        }
    }
}
