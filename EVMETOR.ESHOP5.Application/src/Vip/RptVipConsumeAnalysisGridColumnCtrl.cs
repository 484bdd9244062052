/*
 * Adds one optional column, branch_vipqty, to the VIP consumption analysis grid after the base
 * column handling runs. The column binds to the property of the same name on
 * RptVipConsumeAnalysisDTO. It is appended only when the system setting branch_vipqty equals "1".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipConsumeAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;

        public RptVipConsumeAnalysisGridColumnCtrl()
        {
        }

        public RptVipConsumeAnalysisGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base adjustment runs first, so the extra column lands after whatever the base
            // leaves in cols.
            base.DealColumnsWithOperRights(operId, cols);
            ISysSettingService sysSettingService = new SysSettingService();
            t_sys_grid_column_setting col = new t_sys_grid_column_setting
            {
                flag = "RptVipConsumeAnalysis",
                field = "branch_vipqty",
                title = "本店会员消费",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 17,
                editable = "",
                operId = ""
            };
            // Any other setting value leaves cols unchanged. Each call that passes this check
            // appends a new entry, so two calls on the same list add the column twice.
            if (sysSettingService.GetSystemValByVarId("branch_vipqty", "0").Equals("1"))
            {
                cols.Add(col);
            }
        }
    }
}
