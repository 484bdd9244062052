/*
 * Replaces a grid's column list with a fixed set of six order columns, but only when the sheet
 * type is "WORD". Spec is the entry point and SetColumnsForWOrder does the replacement. For any
 * other sheet type the list is left exactly as passed in.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 选择单号列定义类
    /// </summary>
    public partial class BaseSelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Starts empty, so Spec changes nothing until the field holds "WORD". The comparison is
        /// exact and case-sensitive.
        /// </summary>
        private string _sheetType = string.Empty;

        /// <summary>
        /// 继承接口定义方法进行定义
        /// </summary>
        /// <param name="cols"></param>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // Any other value, including the empty start value, returns without touching cols.
            if (_sheetType == "WORD")
            {
                SetColumnsForWOrder(cols);
            }
        }

        /// <summary>
        /// This method discards whatever columns the caller passed and builds the list anew. Each
        /// of the six columns shares the flag BaseSelectSheetNo, is sortable, visible and
        /// printable, and is left-aligned with a centered header.
        /// </summary>
        private void SetColumnsForWOrder(IList<t_sys_grid_column_setting> cols)
        {
            // Clearing first keeps earlier or default columns from staying beside the new ones,
            // and keeps repeated calls from growing the list.
            cols.Clear();
            // sheet_no and memo are 100 wide. The other four columns are 80.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "sheet_no",
                title = "微订单号",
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
                orderIndex = 0,
                operId = ""
            };
            // All six columns use orderIndex 0, so that field does not tell them apart. Their
            // order in the list comes from the Add calls at the end.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "orderman",
                title = "客户姓名",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "ordertel",
                title = "客户电话",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            // oper_date is the only one of the six with a formatter, "datetime". The others show
            // their raw value.
            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "oper_date",
                title = "下单时间",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "datetime",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "paystatus",
                title = "是否付款",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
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
                orderIndex = 0,
                operId = ""
            };
            // These calls set the list order: sheet_no, orderman, ordertel, oper_date, paystatus,
            // memo. To reorder the columns, reorder these calls.
            cols.Add(col);
            cols.Add(col1);
            cols.Add(col2);
            cols.Add(col3);
            cols.Add(col4);
            cols.Add(col5);
        }
    }
}
