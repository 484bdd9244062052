/*
 * Appends two extra grid column settings, passenger_num and conversion, to the caller's column
 * list for the RptCustomerConsumeBranch grid, but only when the KLKLConversion system value is
 * exactly 1.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 《按门店统计客流与转化率》报表列控制
    /// 根据系统变量决定是否展示转化率和客流量
    /// </summary>
    public class RptCustomerConsumeBranchColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Both settings are built on every call, even when they are not added. orderIndex 13
            // and 14 set their relative order, and operId is left empty.
            t_sys_grid_column_setting gridSetting1 = new t_sys_grid_column_setting
            {
                flag = "RptCustomerConsumeBranch",
                field = "passenger_num",
                title = "客流量",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting gridSetting2 = new t_sys_grid_column_setting
            {
                flag = "RptCustomerConsumeBranch",
                field = "conversion",
                title = "转化率",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            // Any other value leaves cols untouched. When the columns are added, the caller's list
            // is changed in place, so calling this twice on the same list adds them twice.
            if (CommonBLL.GetSystemValue("KLKLConversion") == "1") //开启现实
            {
                cols.Add(gridSetting1);
                cols.Add(gridSetting2);
            }
        }
    }
}
