/*
 * Appends approval status columns to the TAQueryGrid based on two TA service settings: a
 * headquarters approval column and an area approval column. The two settings are read from one
 * service instance and checked independently, so either, both or neither column is added.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TAQueryGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            var service = new TAAppService();
            // Each column is built only inside its branch, so nothing is allocated when the
            // setting is off.
            if (service.TransApprHQ)
            {
                //总部审批标志
                t_sys_grid_column_setting otherApprFlag = new t_sys_grid_column_setting()
                {
                    flag = "TAQueryGrid",
                    field = "other_appr_flag",
                    title = "总部审批",
                    width = 68,
                    align = "center",
                    halign = "center",
                    formatter = "hqApproveStatus",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 3,
                    operId = ""
                };
                cols.Add(otherApprFlag);
            }


            // This is checked even when TransApprHQ is true; with both settings on, cols gains
            // other_appr_flag and then area_appr_flag, both formatted by hqApproveStatus.
            if (service.TransApprArea)
            {
                //区域审批标志
                t_sys_grid_column_setting areaApprFlag = new t_sys_grid_column_setting()
                {
                    flag = "TAQueryGrid",
                    field = "area_appr_flag",
                    title = "区域审批",
                    width = 68,
                    align = "center",
                    halign = "center",
                    formatter = "hqApproveStatus",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 4,
                    operId = ""
                };

                cols.Add(areaApprFlag);
            }
        }
    }
}
