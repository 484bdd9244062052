/*
 * Appends the sheet-selection columns for DI sheets to a column list: the transfer-out and
 * receiving warehouse names, a memo, and, only when the sheet type is DO, a visible reference
 * status column paired with a hidden one. The sheet type is fixed at construction and read each
 * time Spec runs.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class DISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Defaults to an empty string, so an instance made with the parameterless constructor
        /// never adds the reference columns.
        /// </summary>
        private string sheetType = string.Empty;

        public DISelectSheetNoGridColumnSpec()
        {
        }

        public DISelectSheetNoGridColumnSpec(string sheetType)
        {
            // Stored as given; a null sheetType simply fails the DO comparison in Spec.
            this.sheetType = sheetType;
        }

        /// <summary>
        /// Appends to cols without clearing or checking it, so calling Spec twice on the same list
        /// adds every column twice.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            //调出仓库
            t_sys_grid_column_setting branchName = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "调出仓库",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };

            //收货仓库
            t_sys_grid_column_setting dBranchName = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "收货仓库",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            //是否已被引用
            t_sys_grid_column_setting usedVoucherText = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "Used_VoucherText",
                title = "是否引用",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            //已被引用
            t_sys_grid_column_setting usedVoucher = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "Used_Voucher",
                title = "",
                width = 0,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "1",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            //备注
            t_sys_grid_column_setting memo = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
                width = 160,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            cols.Add(branchName);

            cols.Add(dBranchName);
            // The comparison is ordinal and case-sensitive, so only the exact value DO matches;
            // for example, "do" or " DO" adds no reference columns.
            if (sheetType == "DO")
            {
                cols.Add(usedVoucherText);
                // Used_Voucher has zero width, is hidden and is not printed, so it stays in the
                // column set next to the visible Used_VoucherText without being shown.
                cols.Add(usedVoucher);
            }
            // The memo is added last in every case, so the columns end up in cols in the same
            // order as their orderIndex values 2 to 6, or 2, 3 and 6 without the reference
            // columns.
            cols.Add(memo);
        }
    }
}
