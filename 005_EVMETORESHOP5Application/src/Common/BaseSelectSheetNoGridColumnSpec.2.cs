using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Replaces the grid columns for one sheet type and leaves every other type alone.
    /// </summary>
    public class BaseSelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        private string _sheetType = string.Empty;

        /// <summary>
        /// sheetType is stored as given. Null, or any value other than "WORD", makes Spec do
        /// nothing.
        /// </summary>
        public BaseSelectSheetNoGridColumnSpec(string sheetType)
        {
            _sheetType = sheetType;
        }

        public void Spec(IList<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            // This is an ordinal, case-sensitive match, so "word" or " WORD" does not select the
            // fixed column set.
            if (_sheetType == "WORD")
            {
                SetColumnsForWOrder(cols);
            }

        }

        /// <summary>
        /// 按照要求的设置列
        /// </summary>
        /// <param name="cols"></param>
        private void SetColumnsForWOrder(IList<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            // Clearing first throws away every column the caller passed in, so the list always
            // ends with exactly the six columns below. A read-only or array-backed list throws
            // here.
            cols.Clear();
            // All six columns share orderIndex 0 and flag "BaseSelectSheetNo". Their position in
            // the list, set by the Add calls at the end, is the only thing that orders them.
            ESHOP5.Entity.t_sys_grid_column_setting sheet_no = new ESHOP5.Entity.t_sys_grid_column_setting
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
            ESHOP5.Entity.t_sys_grid_column_setting orderman = new ESHOP5.Entity.t_sys_grid_column_setting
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
            ESHOP5.Entity.t_sys_grid_column_setting ordertel = new ESHOP5.Entity.t_sys_grid_column_setting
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
            // This is the only column with a formatter; the other five leave it empty.
            ESHOP5.Entity.t_sys_grid_column_setting oper_date = new ESHOP5.Entity.t_sys_grid_column_setting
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
            ESHOP5.Entity.t_sys_grid_column_setting paystatus = new ESHOP5.Entity.t_sys_grid_column_setting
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
            ESHOP5.Entity.t_sys_grid_column_setting memo = new ESHOP5.Entity.t_sys_grid_column_setting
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
            // The list order follows these Add calls, so reordering these lines reorders the
            // columns.
            cols.Add(sheet_no);
            cols.Add(orderman);
            cols.Add(ordertel);
            cols.Add(oper_date);
            cols.Add(paystatus);
            cols.Add(memo);

        }
    }
}
