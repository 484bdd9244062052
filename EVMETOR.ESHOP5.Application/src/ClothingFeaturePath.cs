/*
 * Adds five fixed clothing columns (barcode, colour, size, season and year) directly after a named
 * anchor column in a report's grid-column list or print-column list. Each method changes the list
 * it receives in place and returns that same list. Both throw ArgumentException when the anchor
 * column is absent.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application
{
    public class ClothingFeaturePath
    {
        /// <summary>
        /// 处理报表列 - 添加服装服务特性扩展列
        /// </summary>
        /// <param name="columns">报表的Columns集合</param>
        /// <param name="insertPositionColumn">需服务特性扩展列插入到某列之后</param>
        public static List<t_sys_grid_column_setting> PathReportColumns(List<t_sys_grid_column_setting> columns, string insertPositionColumn = "item_name")
        {
            // An empty or null anchor falls back to item_name. PathReportPrintColumns has no such
            // fallback, so a null anchor there matches nothing and throws.
            if (string.IsNullOrEmpty(insertPositionColumn))
            {
                insertPositionColumn = "item_name";
            }

            // The list must not be empty, because the flag copied into the new columns comes from
            // its first entry.
            var flag = columns.FirstOrDefault().flag;
            var posIndex = columns.FindIndex(c =>
            {
                // Field names are compared ignoring case, so "Item_Name" matches "item_name".
                return c.field.Equals(insertPositionColumn, StringComparison.CurrentCultureIgnoreCase);
            });

            if (posIndex < 0)
            {
                throw new ArgumentException(string.Format("服务特性统一添加在品名（{0}）列后，此报表找不到该列。请确认该报表是否要添加服装特性！", insertPositionColumn));
            }

            // The anchor must have an orderIndex value. All five new columns get the anchor's
            // orderIndex plus one, and the columns after them keep their own values. Example: an
            // anchor at list position 2 with orderIndex 7 puts the new columns at positions 3 to
            // 7, each with orderIndex 8.
            var orderIndex = columns[posIndex].orderIndex.Value;
            orderIndex = orderIndex + 1;
            // posIndex += 1 gives the position just after the anchor, so the new columns follow it
            // in the order listed.
            columns.InsertRange(posIndex += 1, new t_sys_grid_column_setting[] {
                new t_sys_grid_column_setting(){flag = flag, field = "item_barcode",title  = "子码",width  = 120,align  = "left",halign  = "center",formatter  = "",editor  = "",sortable  = "0",hidden  = "0",checkbox  = "0",isPrint  = "1",styler  = "",orderIndex = orderIndex,operId = ""},
                new t_sys_grid_column_setting(){flag = flag, field = "color_name",title  = "花色",width  = 80,align  = "left",halign  = "center",formatter  = "",editor  = "",sortable  = "0",hidden  = "0",checkbox  = "0",isPrint  = "1",styler  = "",orderIndex = orderIndex,operId = ""},
                new t_sys_grid_column_setting(){flag = flag, field = "size_name",title  = "尺码",width  = 80,align  = "left",halign  = "center",formatter  = "",editor  = "",sortable  = "0",hidden  = "0",checkbox  = "0",isPrint  = "1",styler  = "",orderIndex = orderIndex,operId = ""},
                new t_sys_grid_column_setting(){flag = flag, field = "season_name",title  = "季节",width  = 80,align  = "left",halign  = "center",formatter  = "",editor  = "",sortable  = "0",hidden  = "0",checkbox  = "0",isPrint  = "1",styler  = "",orderIndex = orderIndex,operId = ""},
                new t_sys_grid_column_setting(){flag = flag, field = "year_no",title  = "年份",width  = 80,align  = "left",halign  = "center",formatter  = "",editor  = "",sortable  = "0",hidden  = "0",checkbox  = "0",isPrint  = "1",styler  = "",orderIndex = orderIndex,operId = ""},
            });

            return columns;
        }

        /// <summary>
        /// 处理报表打印列 - 添加服装服务特性扩展列
        /// </summary>
        /// <param name="columns">报表的Columns集合</param>
        /// <param name="insertPositionColumn">需服务特性扩展列插入到某列之后</param>
        public static List<EVMETOR.ESHOP5.Application.Core.PrintGridColumnDTO> PathReportPrintColumns(List<EVMETOR.ESHOP5.Application.Core.PrintGridColumnDTO> columns, string insertPositionColumn = "item_name")
        {            
            var posIndex = columns.FindIndex(c =>
            {
                return c.field.Equals(insertPositionColumn, StringComparison.CurrentCultureIgnoreCase);
            });

            if (posIndex < 0)
            {
                throw new ArgumentException(string.Format("服务特性统一添加在品名（{0}）列后，此报表找不到该列。请确认该报表是否要添加服装特性！", insertPositionColumn));
            }

            // Same rule as in the grid version: the new print columns share the anchor's
            // orderIndex plus one and are all visible.
            var orderIndex = columns[posIndex].orderIndex.Value;
            orderIndex = orderIndex + 1;
            columns.InsertRange(posIndex += 1, new PrintGridColumnDTO[] {
                new PrintGridColumnDTO(){field = "item_barcode",title  = "子码",width  = 120,align  = "left",halign  = "center",formatter  = "",hidden = false,orderIndex = orderIndex},
                new PrintGridColumnDTO(){field = "color_name",title  = "花色",width  = 80,align  = "left",halign  = "center",formatter  = "",hidden = false,orderIndex = orderIndex},
                new PrintGridColumnDTO(){field = "size_name",title  = "尺码",width  = 80,align  = "left",halign  = "center",formatter  = "",hidden = false,orderIndex = orderIndex},
                new PrintGridColumnDTO(){field = "season_name",title  = "季节",width  = 80,align  = "left",halign  = "center",formatter  = "",hidden = false,orderIndex = orderIndex},
                new PrintGridColumnDTO(){field = "year_no",title  = "年份",width  = 80,align  = "left",halign  = "center",formatter  = "",hidden = false,orderIndex = orderIndex},
            });

            return columns;
        }
    }
}
