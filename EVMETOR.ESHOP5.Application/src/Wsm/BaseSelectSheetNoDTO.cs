/*
 * Supplies extra columns for a sheet-number selection grid, one spec per sheet kind (TN, TO, TI).
 * Each spec unconditionally appends the same two fields, branch_name and d_branch_name, under the
 * flag BaseSelectSheetNo at orderIndex 3 and 4. Only the headings differ, so the same two data
 * fields are labeled to suit each sheet kind. There is no operator-rights check here, unlike the
 * order grid controllers.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    #region 其他入库
    /// <summary>
    /// This spec adds the warehouse columns for the TN sheet kind, titling branch_name and
    /// d_branch_name as two different warehouses.
    /// </summary>
    class TNSelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Mutates the caller's list in place. It needs a writable IList, since Add on a read-only
        /// list throws.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            //正品仓
            t_sys_grid_column_setting branch_name = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "正品仓库",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            //试用品仓
            t_sys_grid_column_setting d_branch_name = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "试用品仓",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // branch_name is added before d_branch_name, matching their orderIndex values of 3 and
            // 4.
            cols.Add(branch_name);
            cols.Add(d_branch_name);
        }
    }
    #endregion



    #region 其他出库
    /// <summary>
    /// This is the TO variant: the same two fields, headed as the requesting branch and the issuing
    /// warehouse.
    /// </summary>
    class TOSelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// This appends to cols and returns nothing. Calling it twice on one list would add both
        /// columns twice.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            //要货分店
            t_sys_grid_column_setting branch_name = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "要货分店",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            //发放仓库
            t_sys_grid_column_setting d_branch_name = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "发放仓库",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // The columns are appended in list order, branch_name first.
            cols.Add(branch_name);
            cols.Add(d_branch_name);
        }
    }
    #endregion

    #region 报损单
    /// <summary>
    /// This is the TI variant. The heading the TO spec gives to d_branch_name goes to branch_name
    /// here, so the same heading names a different field per sheet kind.
    /// </summary>
    class TISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// This always adds exactly two columns to cols, whatever it already holds.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            //发放仓库
            t_sys_grid_column_setting branch_name = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "发放仓库",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            //领用分店
            t_sys_grid_column_setting d_branch_name = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "领用分店",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // branch_name goes ahead of d_branch_name, consistent with the other two specs.
            cols.Add(branch_name);
            cols.Add(d_branch_name);
        }
    }
    #endregion
}
