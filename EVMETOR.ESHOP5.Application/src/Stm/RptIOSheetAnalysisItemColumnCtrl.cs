/*
 * Adds a batch-number column, bound to item_barcode at orderIndex 11 of the RptIOSheetAnalysisItem
 * grid, to the caller's list only when the item_batch system variable check returns true. operId
 * is not consulted.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptIOSheetAnalysisItemColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            ISysSettingService syssetde = new SysSettingService();
            t_sys_grid_column_setting batchCol = new t_sys_grid_column_setting
            {
                flag = "RptIOSheetAnalysisItem",
                field = "item_barcode",
                title = "批次号",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // The column object is built on every call, but cols is left unchanged unless
            // ShowSysVarId returns true.
            if (syssetde.ShowSysVarId("item_batch"))
            {
                cols.Add(batchCol);
            }
        }
    }
}
