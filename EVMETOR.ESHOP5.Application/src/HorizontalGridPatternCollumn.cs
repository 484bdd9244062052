/*
 * Adds the horizontal-layout columns to a grid's column settings, chosen by the grid flag given to
 * the constructor. DealColumns changes the passed list in place. For most flags it finds the
 * real_qty column, appends a color column and a size column built by SheetCommonGridPatternCols at
 * a flag-specific orderIndex, and that call also switches real_qty to the horizontal quantity
 * editor. For a fixed set of document flags it then removes the size_name and color_name columns.
 * SheetGridPatternCols builds similar columns by cloning the quantity column instead of using
 * fixed settings.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application
{
    public class HorizontalGridPatternCollumn : BaseGridPatternCollumn
    {
        public HorizontalGridPatternCollumn(string gridFlag) : base(gridFlag) { }
        /// <summary>
        /// Returns without changes when the flag is null or empty. Every branch except
        /// SelectItemGrid needs a real_qty column in cols. If there is none, FirstOrDefault yields
        /// null and setting its editor throws a NullReferenceException.
        /// </summary>
        public override void DealColumns(List<t_sys_grid_column_setting> cols)
        {
            if (string.IsNullOrEmpty(_gridFlag))
            {
                return;
            }

            // The int passed for each flag becomes the orderIndex of both added columns: 9 for
            // POGrid, PIGrid, ROGrid and RTGrid, 5 for SOGrid and RIGrid, 7 for CRGrid, and 6 for
            // CHGrid and any other flag.
            switch (_gridFlag)
            {
                case "POGrid":
                case "PIGrid":
                case "ROGrid":
                case "RTGrid":
                    var qtyCol = cols.FirstOrDefault(t => t.field == "real_qty");
                    List<t_sys_grid_column_setting> sheetCols = SheetCommonGridPatternCols(_gridFlag, 9, ref qtyCol);
                    cols.AddRange(sheetCols);
                    break;
                case "SOGrid":
                case "RIGrid":
                    var qtyColSO = cols.FirstOrDefault(t => t.field == "real_qty");
                    List<t_sys_grid_column_setting> sheetColsSO = SheetCommonGridPatternCols(_gridFlag, 5, ref qtyColSO);
                    cols.AddRange(sheetColsSO);
                    break;
                case "CRGrid":
                    var qtyColCR = cols.FirstOrDefault(t => t.field == "real_qty");
                    List<t_sys_grid_column_setting> sheetColsCR = SheetCommonGridPatternCols(_gridFlag, 7, ref qtyColCR);
                    cols.AddRange(sheetColsCR);
                    break;
                case "DYGrid":
                    var qtyColDY = cols.FirstOrDefault(t => t.field == "real_qty");
                    // DYGrid adds no columns and only switches the quantity column's editor.
                    qtyColDY.editor = "edRealQtyNumberForHori";
                    break;
                case "SelectItemGrid":
                    // SelectItemGrid gets a single color_group column and leaves real_qty as it
                    // is.
                    cols.Add(SelectItemGridPatternCol());
                    break;
                case "CHGrid":
                    var qtyColCH = cols.FirstOrDefault(t => t.field == "real_qty");
                    List<t_sys_grid_column_setting> sheetColsCH = SheetCommonGridPatternCols(_gridFlag, 6, ref qtyColCH);
                    cols.AddRange(sheetColsCH);
                    break;
                default:
                    var qtyColDef = cols.FirstOrDefault(t => t.field == "real_qty");
                    List<t_sys_grid_column_setting> sheetColsDef = SheetCommonGridPatternCols(_gridFlag, 6, ref qtyColDef);
                    cols.AddRange(sheetColsDef);
                    break;
            }
            #region 单据类型的特殊处理
            //出库单据，采购进货单，采购退货单，RL单横版时候不展示size_name,分类属性字段
            if (_gridFlag == "SOGrid" || _gridFlag == "SSGrid" || _gridFlag == "IOGrid" || _gridFlag == "APGrid"
                || _gridFlag == "PIGrid" || _gridFlag == "POGrid" || _gridFlag == "ROGrid" || _gridFlag == "RIGrid"
                || _gridFlag == "DIGrid" || _gridFlag == "DOGrid" || _gridFlag == "RTGrid")
            {
                // An index of 0 means "not found", so a matching column at position 0 is never
                // recorded or removed. Only the first occurrence of each field is recorded.
                int sizeNameIdx = 0;
                int colorNameIdx = 0;
                int sizeGroupIdx = 0;
                for (int i = 0; i < cols.Count; i++)
                {
                    var item = cols[i];
                    if (item.field == "size_name" && sizeNameIdx == 0)
                    {
                        sizeNameIdx = i;
                        continue;
                    }
                    if (item.field == "color_name" && colorNameIdx == 0)
                    {
                        colorNameIdx = i;
                        continue;
                    }
                    if (item.field == "size_group" && sizeGroupIdx == 0)
                    {
                        sizeGroupIdx = i;
                        continue;
                    }
                }
                // When no size_group column was found, size_name is removed first and color_name
                // second.
                if (sizeGroupIdx == 0)
                {
                    if (sizeNameIdx > 0)
                    {
                        cols.RemoveAt(sizeNameIdx);
                    }
                    if (colorNameIdx > 0)
                    {
                        cols.RemoveAt(colorNameIdx);
                    }
                }
                else
                {
                    // size_name and the first color_name are removed, highest index first so the
                    // other recorded index stays valid.
                    foreach (int idx in new[] { sizeNameIdx, colorNameIdx }.Where(t => t > 0).OrderByDescending(t => t))
                    {
                        // Example: with size_name at 1, color_name at 3 and size_group at 4, index
                        // 3 is removed and then index 1, which leaves size_group at position 2.
                        cols.RemoveAt(idx);
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Builds the single SelectItemGrid column: color_group, 210 wide, left aligned, printable,
        /// rendered by horiItemColor, at orderIndex 0.
        /// </summary>
        private t_sys_grid_column_setting SelectItemGridPatternCol()
        {
            return new t_sys_grid_column_setting { flag = "SelectItemGrid", field = "color_group", title = "花色", width = 210, align = "left", halign = "center", formatter = "horiItemColor", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 0, operId = "" };
        }
        /// <summary>
        /// Places cloned color_name and size_group columns one orderIndex before the quantity
        /// column, then moves real_qty one step later. For example, real_qty at 6 gives two columns
        /// at 5 and real_qty at 7. The quantity changes reach the caller through qtyCol, not
        /// through the returned list.
        /// </summary>
        private List<t_sys_grid_column_setting> SheetGridPatternCols(ref t_sys_grid_column_setting qtyCol)
        {

            List<t_sys_grid_column_setting> cols = new List<t_sys_grid_column_setting>
            {
            };
            t_sys_grid_column_setting color = qtyCol.Clone();
            color.title = "花色";
            color.formatter = "horiSheetColor";
            color.width = 100;
            color.field = "color_name";
            color.orderIndex = qtyCol.orderIndex - 1;
            cols.Add(color);

            t_sys_grid_column_setting size = qtyCol.Clone();
            size.title = "尺码";
            size.formatter = "horiSheetSize";
            size.width = 200;
            size.field = "size_group";
            size.orderIndex = qtyCol.orderIndex - 1;
            cols.Add(size);

            qtyCol.editor = "edNumberFormatSpan";
            qtyCol.orderIndex = qtyCol.orderIndex + 1;
            return cols;

        }
        /// <summary>
        /// Returns a new read-only color_name column (span editor, editable "0") and a size_group
        /// column (edHoriSizeCtrl editor, editable "1"). Both are tagged with gridFlag and share
        /// the same orderIndex. The real_qty entry already in the caller's list gets its editor
        /// changed in place.
        /// </summary>
        private List<t_sys_grid_column_setting> SheetCommonGridPatternCols(string gridFlag, int orderIndex, ref t_sys_grid_column_setting qtyCol)
        {
            List<t_sys_grid_column_setting> cols = new List<t_sys_grid_column_setting>();
            cols.Add(new t_sys_grid_column_setting { flag = gridFlag, field = "color_name", title = "花色", width = 100, align = "left", halign = "center", formatter = "", editor = "span", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = orderIndex, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = gridFlag, field = "size_group", title = "尺码", width = 200, align = "left", halign = "center", formatter = "horiSheetSize", editor = "edHoriSizeCtrl", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = orderIndex, operId = "" });
            qtyCol.editor = "edRealQtyNumberForHori";
            return cols;

        }
    }
}
