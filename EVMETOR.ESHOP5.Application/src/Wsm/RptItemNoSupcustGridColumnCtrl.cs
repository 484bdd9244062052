/*
 * Appends nine column settings for a supplier report grid to the caller's list, after the base
 * class has handled that list. Each setting carries the flag "RptItemNoSupcust" and gives a data
 * field, a title, a width and an orderIndex from 0 to 8. All nine share the same remaining
 * settings: left-aligned cells, centred headers, hidden "0", isPrint "1" and an empty operId, so
 * each column is shown and printed. The list is changed in place and nothing is returned.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;

using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 报表 供应商维护设置
    /// </summary>
    public class RptItemNoSupcustGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 设置列表格列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base class handles the columns first, so the nine columns below are appended
            // after whatever the base call leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);
            // The branch service and the operator lookup below are not used by the rest of this
            // method.
            IBranchService branchService = new BranchService();
            IOperService operService = new OperService();

            // The operator record is read here, but no column below depends on it, so every
            // operator gets the same nine columns.
            t_sys_operator currOper = operService.GetOperator(operId);

            //编码	
            t_sys_grid_column_setting col1631 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //主供应商
            t_sys_grid_column_setting col1637 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //助记码
            t_sys_grid_column_setting col1632 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //送货周期
            t_sys_grid_column_setting col1634 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //经营方式
            t_sys_grid_column_setting col1633 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //业务员
            t_sys_grid_column_setting col1635 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //结算方式
            t_sys_grid_column_setting col1636 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //结账周期
            t_sys_grid_column_setting col1638 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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
            //月结账周期
            t_sys_grid_column_setting col1639 = new t_sys_grid_column_setting
            {
                flag = "RptItemNoSupcust",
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

            // The list order follows orderIndex 0 to 8, which is not the order the variables are
            // declared in. Keep the two in step when inserting a column, or the grid order and the
            // print order may differ.
            cols.Add(col1631);
            // The numbers in the variable names do not follow orderIndex; col1637 holds the
            // sup_name column at orderIndex 1, so it is added second, right after the code column.
            cols.Add(col1637);
            // The sub_no column has orderIndex 2 and a width of 120, the same width as most of the
            // other columns here.
            cols.Add(col1632);
            // po_cycle is added before sale_way because its orderIndex of 3 is lower, even though
            // its variable suffix 1634 is higher than the 1633 of col1633.
            cols.Add(col1634);
            // sale_way has orderIndex 4 and a width of 90. Only this column and the two 80-wide
            // columns differ from the common width of 120.
            cols.Add(col1633);
            // The oper_name field is a column name only, and the setting is not filled from the
            // currOper record read earlier. It has orderIndex 5 and a width of 80.
            cols.Add(col1635);
            // The three settlement columns follow in orderIndex 6, 7 and 8. This first one shows
            // check_out_flag under the title 结算方式.
            cols.Add(col1636);
            // check_out_day has orderIndex 7. Its variable suffix 1638 follows 1636, so the name
            // numbers and the add order agree for these last three columns.
            cols.Add(col1638);
            // This adds the final column, check_out_date, at orderIndex 8. No check is made for an
            // entry with the same field already in cols, so calling this method twice on one list
            // adds the nine settings twice.
            cols.Add(col1639);

        }
    }
}
