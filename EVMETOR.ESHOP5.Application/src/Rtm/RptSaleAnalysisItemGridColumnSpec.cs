/*
 * Appends eight extra columns to an item sales-analysis grid when the system setting
 * ixsavel_customize equals "1". The setting is read before the existing list is touched, so when
 * it is off, cols is returned as given. When it is on, each new column copies its flag from the
 * first existing column and is appended after the current entries. The new columns are four
 * stock-receipt columns (date, quantities, count) and four category levels.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Implements IGridColumnSpec. No state is kept between calls.
    /// </summary>
    public class RptSaleAnalysisItemGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Appends stock-receipt and category columns to the item sales-analysis grid when the
        /// ixsavel_customize system setting is on.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // A fresh service is created on each call. The null second argument is passed through
            // exactly as written.
            ISysSettingService settingService = new SysSettingService();
            // This is an exact string comparison, so a null, "0" or any other value leaves the
            // feature off.
            bool customize = settingService.GetSystemValByVarId("ixsavel_customize", null) == "1";
            if (!customize)
            {
                // Returning here happens before cols[0] is read, so an empty list passes through
                // untouched when the setting is off.
                return;
            }

            // Reading cols[0] requires the list to hold at least one column when the setting is
            // on. The datetime formatter and left alignment apply only to this column.
            t_sys_grid_column_setting col_first_pi_date = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "first_pi_date", title = "首次入库时间",
                width = 130, align = "left", halign = "center", formatter = "datetime", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 41, operId = ""
            };

            // The quantity columns use the "qty" formatter and are right-aligned. orderIndex 42 is
            // not used by any column here.
            t_sys_grid_column_setting col_last_pi_qty = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "last_pi_qty", title = "最近入库数量",
                width = 80, align = "right", halign = "center", formatter = "qty", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 43, operId = ""
            };

            t_sys_grid_column_setting col_total_pi_qty = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "total_pi_qty", title = "总入库数量",
                width = 80, align = "right", halign = "center", formatter = "qty", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 44, operId = ""
            };

            // The count column has no formatter, unlike the quantity columns.
            t_sys_grid_column_setting col_total_pi_time = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "total_pi_time", title = "总入库次数",
                width = 80, align = "right", halign = "center", formatter = "", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 45, operId = ""
            };

            // The four category columns are left-aligned text with orderIndex 46 to 49, one per
            // category level.
            t_sys_grid_column_setting col_first_cls = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "first_cls", title = "一级类别",
                width = 80, align = "left", halign = "center", formatter = "", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 46, operId = ""
            };

            t_sys_grid_column_setting col_second_cls = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "second_cls", title = "二级类别",
                width = 80, align = "left", halign = "center", formatter = "", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 47, operId = ""
            };

            t_sys_grid_column_setting col_third_cls = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "third_cls", title = "三级类别",
                width = 80, align = "left", halign = "center", formatter = "", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 48, operId = ""
            };

            t_sys_grid_column_setting col_last_cls = new t_sys_grid_column_setting {
                flag = cols[0].flag, field = "last_cls", title = "末级类别",
                width = 80, align = "left", halign = "center", formatter = "", editor = "",
                sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 49, operId = ""
            };

            // The columns are appended in orderIndex order. Nothing checks for existing fields, so
            // running Spec twice on one list adds the eight columns twice.
            cols.Add(col_first_pi_date);
            cols.Add(col_last_pi_qty);
            cols.Add(col_total_pi_qty);
            cols.Add(col_total_pi_time);
            cols.Add(col_first_cls);
            cols.Add(col_second_cls);
            cols.Add(col_third_cls);
            cols.Add(col_last_cls);                    
        }
    }
}
