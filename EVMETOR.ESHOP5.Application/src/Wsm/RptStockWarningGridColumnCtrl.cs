/*
 * Extends the base grid column handling for the stock warning grid by appending a main supplier
 * (sup_name) column after base rights processing has run on the same list. The column is added
 * only when the resolved branch is 0000 or when that branch's supplier visibility setting returns
 * "1".
 */
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptStockWarningGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            BranchService bbale = new BranchService();
            OperService ose = new OperService();
            t_sys_operator entity = ose.GetOperator(operId);
            // Operator 1001 is mapped to branch 0000 whatever branch its record holds. Its record
            // is still fetched on the line above.
            string branch = operId == "1001" ? "0000" : entity.branch_no;


            t_sys_grid_column_setting col = new t_sys_grid_column_setting
            {
                flag = "RptStockWarning",
                field = "sup_name",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = "",
            };

            // When the branch is 0000, the || short-circuits, so GetIsSupVisible is not called.
            if (branch == "0000" || bbale.GetIsSupVisible(branch) == "1")
            {
                cols.Add(col);
            }
        }
    }
}
