/*
 * Replaces a selection grid's column list with a fixed set of five item columns: code, own code,
 * name, size and purchase price. Spec modifies the caller's list in place. Because it starts by
 * clearing the list, the result never depends on what columns were passed in. Every column uses
 * the BaseSelectSheetNo flag with left alignment and centred headers. No operator is passed in, so
 * the purchase price column is added without any price-right check.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm {
    public class CSSelectCSItemsGridColumnSpec : IGridColumnSpec {
        /// <summary>
        /// 指定列表并进行过滤
        /// </summary>
        public void Spec(System.Collections.Generic.IList<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols) {
            // Any incoming column settings are discarded, including ones a caller may have
            // customised.
            cols.Clear();

            // The item code column is the first one added and has orderIndex 2.
            t_sys_grid_column_setting item_no = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "item_no",
                title = "款号",
                width = 105,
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
            t_sys_grid_column_setting item_subno = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "item_subno",
                title = "自编码",
                width = 103,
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

            // The name column is the widest, at 196.
            t_sys_grid_column_setting item_name = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "item_name",
                title = "品名",
                width = 196,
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
            // item_size and the price column below both have orderIndex 5.
            t_sys_grid_column_setting item_size = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "item_size",
                title = "规格",
                width = 75,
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
            // Although it is a numeric price using the price formatter, this column keeps left
            // alignment like the text columns.
            t_sys_grid_column_setting price = new t_sys_grid_column_setting() {
                flag = "BaseSelectSheetNo",
                field = "price",
                title = "进货价",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""


            };

            // After clearing, the list holds these five columns in this Add order.
            cols.Add(item_no);
            cols.Add(item_subno);
            cols.Add(item_name);
            cols.Add(item_size);
            cols.Add(price);
            
        }
    }
}
