/*
 * Appends nine fixed column definitions for the RptItemNoBusiness grid to a list the caller
 * supplies, after the base class has processed that list. Every definition shares the same flag,
 * left-aligned cells, centered headers, hidden "0", isPrint "1" and an empty operId. Only field,
 * title, width and orderIndex differ between them. Nothing is returned: the caller sees the result
 * through its own list reference. An operator lookup runs before the columns are built.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Builds the full column list for the suppliers-with-no-purchases grid. All nine columns are
    /// added for every operator.
    /// </summary>
    public class RptItemNoBusinessGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols must be non-null because Add is called on it directly. Nothing checks for fields
        /// already in the list, so calling this twice on the same list appends all nine columns
        /// twice.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs first, so any entries it leaves in cols stay ahead of the nine
            // appended below.
            base.DealColumnsWithOperRights(operId, cols);

            // Both services are constructed directly with new, so every call to this method builds
            // fresh service instances.
            IBranchService branchSrv = new Domain.Bas.Implement.BranchService();
            IOperService operSrv = new Domain.Admin.Implement.OperService();

            // For any id other than the literal "1001", GetOperator must return a non-null
            // operator, or reading branch_no throws a NullReferenceException. For "1001" branch_no
            // is never read and branchNo is the empty string.
            var oper = operSrv.GetOperator(operId);
            // The operator is looked up before the operator id is checked, so GetOperator runs for
            // 1001 too.
            var branchNo = (operId == "1001" ? "" : oper.branch_no);

            // orderIndex runs from 0 to 8 in the same order in which the columns are added below.
            t_sys_grid_column_setting itemsupcust_no = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "supcust_no",
                title = "编码",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            // Widths are plain pixel-style integers; the nine columns add up to
            // 80+120+120+120+90+80+120+120+120 = 970.
            t_sys_grid_column_setting itemsup_name = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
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
                orderIndex = 1,
                operId = ""
            };
            // Flags such as hidden and isPrint are strings, not booleans, so "0" and "1" must be
            // written as text exactly as shown.
            t_sys_grid_column_setting sub_no = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "sub_no",
                title = "助记码",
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
                orderIndex = 2,
                operId = ""
            };
            // The title is the header text shown to users; the field must match a property name in
            // the report rows for the cell to fill.
            t_sys_grid_column_setting po_cycle = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "po_cycle",
                title = "送货周期(天)",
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
                orderIndex = 3,
                operId = ""
            };
            // This column is 90 wide, the only width that is neither 80 nor 120.
            t_sys_grid_column_setting sale_way = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "sale_way",
                title = "经营方式",
                width = 90,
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


            // Shares width 80 with the code column; every other setting matches its neighbours.
            t_sys_grid_column_setting oper_name = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "oper_name",
                title = "业务员",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            // formatter, editor and styler stay empty, so cells show the raw field value without
            // client-side formatting.
            t_sys_grid_column_setting check_out_flag = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "check_out_flag",
                title = "结算方式",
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
                orderIndex = 6,
                operId = ""
            };


            // orderIndex 7 places this column between check_out_flag and check_out_date.
            t_sys_grid_column_setting check_out_day = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "check_out_day",
                title = "结账周期",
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
                orderIndex = 7,
                operId = ""
            };
            // The last column, orderIndex 8; a new column added after it would take 9 to keep the
            // sequence unbroken.
            t_sys_grid_column_setting check_out_date = new t_sys_grid_column_setting()
            {
                flag = "RptItemNoBusiness",
                field = "check_out_date",
                title = "月结账周期",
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
                orderIndex = 8,
                operId = ""
            };

            // No price right or supplier visibility check here. Every column is added after the
            // base columns.
            cols.Add(itemsupcust_no);
            // The Add order matches orderIndex. With n entries left by the base call, sup_name
            // lands at list index n+1 and check_out_date at n+8.
            cols.Add(itemsup_name);
            cols.Add(sub_no);
            cols.Add(po_cycle);
            // Swapping two Add lines changes list position but not orderIndex, so the two orders
            // would then disagree.
            cols.Add(sale_way);
            cols.Add(oper_name);
            cols.Add(check_out_flag);
            cols.Add(check_out_day);
            // The method ends after this Add; every appended entry keeps operId empty.
            cols.Add(check_out_date);
        }
    }
}
