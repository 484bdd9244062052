/*
 * Adds pattern-specific columns to a grid's column settings. GridPatternFactory holds one
 * GridPattern, given either as an enum value or as a parsed string, and for a grid flag returns a
 * column handler for that pattern. Callers then pass a list of t_sys_grid_column_setting to
 * DealColumns, which appends to or changes that list in place. DetailGridPatternCollumn adds
 * color_name, size_name and item_barcode columns depending on the flag and switches the real_qty
 * column's editor, while StandardGridPatternCollumn leaves the list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application
{
    public class GridPatternFactory : IGridPatternFactory
    {
        /// <summary>
        /// Starts at Standard; the enum constructor overwrites it, and the string constructor
        /// replaces it through TryParse.
        /// </summary>
        GridPattern _pattern = GridPattern.Standard;

        /// <summary>
        /// Takes the pattern as given; a value with no matching case later yields a null handler
        /// from GridPatternCollumn.
        /// </summary>
        public GridPatternFactory(GridPattern pattern)
        {
            _pattern = pattern;
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric text. A number that
        /// matches no member still parses, and GridPatternCollumn then returns null for it. Any
        /// other unparsable text, including null or empty, throws.
        /// </summary>
        public GridPatternFactory(string pattern)
        {
            if (!Enum.TryParse<GridPattern>(pattern, out _pattern))
            {
                throw new Exception("无效的GridPattern！");
            }
        }

        /// <summary>
        /// A new handler bound to gridFlag is created on each call. The default branch returns
        /// null, so callers must check for null before calling DealColumns.
        /// </summary>
        public virtual IGridPatternCollumn GridPatternCollumn(string gridFlag)
        {
            switch (_pattern)
            {
                case GridPattern.Detail:
                    return new DetailGridPatternCollumn(gridFlag);
                case GridPattern.Horizontal:
                    return new HorizontalGridPatternCollumn(gridFlag);
                case GridPattern.Standard:
                    return new StandardGridPatternCollumn(gridFlag);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Shared base for the handlers; it keeps the grid flag that selects what DealColumns does.
    /// </summary>
    public abstract class BaseGridPatternCollumn : IGridPatternCollumn
    {

        protected string _gridFlag = String.Empty;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="gridFlag"></param>
        public BaseGridPatternCollumn(string gridFlag)
        {
            _gridFlag = gridFlag;
        }
        /// <summary>
        /// Implementations change the passed list in place and return nothing, so the caller sees
        /// the added columns in its own list.
        /// </summary>
        public abstract void DealColumns(List<t_sys_grid_column_setting> cols);
    }
    public class DetailGridPatternCollumn : BaseGridPatternCollumn
    {

        public DetailGridPatternCollumn(string gridFlag) : base(gridFlag) { }

        /// <summary>
        /// A null or empty flag, or one not listed, leaves cols untouched. Among the common sheet
        /// grids, the cases differ only in the orderIndex given to the new columns (5, 6, 7 or 9).
        /// Each of those cases needs cols to contain a column whose field is real_qty, because
        /// SheetCommonGridPatternCols writes to it, and a missing one is null there.
        /// </summary>
        public override void DealColumns(List<t_sys_grid_column_setting> cols)
        {
            if (!String.IsNullOrEmpty(_gridFlag))
            {
                switch (_gridFlag)
                {
                    case "SelectItemGrid":
                        cols.AddRange(SelectItemGridPatternCol());
                        break;
                    case "SSGrid":
                    case "DYGrid":
                    case "IOGrid":
                    case "APGrid":
                    case "DOGrid":
                    case "DIGrid":
                    case "MDGrid":
                    case "OOGrid":
                    case "CHGrid":
                        var col = cols.FirstOrDefault(t => t.field == "real_qty");
                        var dtlCols = SheetCommonGridPatternCols(_gridFlag, 6, ref col);
                        cols.AddRange(dtlCols);
                        break;
                    case "POGrid":
                    case "PIGrid":
                    case "ROGrid":
                    case "RTGrid":
                        var col1 = cols.FirstOrDefault(t => t.field == "real_qty");
                        var dtlCols1 = SheetCommonGridPatternCols(_gridFlag, 9,ref col1);
                        cols.AddRange(dtlCols1);
                        break;
                    case "SOGrid":
                    case "RIGrid":
                        var col5 = cols.FirstOrDefault(t => t.field == "real_qty");
                        var dtlCols5 = SheetCommonGridPatternCols(_gridFlag, 5, ref col5);
                        cols.AddRange(dtlCols5);
                        break;
                    case "CRGrid":
                        var col2 = cols.FirstOrDefault(t => t.field == "real_qty");
                        var dtlCols2 = SheetCommonGridPatternCols(_gridFlag, 7, ref col2);
                        cols.AddRange(dtlCols2);
                        break;
                    case "YPGrid":
                        var dtlCols3 = SheetYPGridPatternCols(_gridFlag, 4);
                        cols.AddRange(dtlCols3);
                        break;
                    case "PDGrid":
                        var dtlCols4 = SheetPDGridPatternCols(_gridFlag, 6);
                        cols.AddRange(dtlCols4);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Two fixed columns, color_name and size_name, at width 80 and orderIndex 0, with an empty
        /// editor and no editable value set, unlike the sheet grids.
        /// </summary>
        private List<t_sys_grid_column_setting> SelectItemGridPatternCol()
        {
            List<t_sys_grid_column_setting> dtlCols = new List<t_sys_grid_column_setting>();
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                field = "color_name",
                title = "花色",
                width = 80,
                align = "left",
                halign = "center",
                formatter = @"",
                editor = @"",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = @""
            };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                field = "size_name",
                title = "尺码",
                width = 80,
                align = "left",
                halign = "center",
                formatter = @"",
                editor = @"",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = @""
            };
            dtlCols.Add(col1);
            dtlCols.Add(col2);
            return dtlCols;
        }

        /// <summary>
        /// The checks below run against this new list, not the caller's columns, so they find
        /// nothing and both columns are added. color_name and size_name are added, non-editable,
        /// only for flags outside the exclusion list; among the callers that means IOGrid, APGrid,
        /// MDGrid, OOGrid, CHGrid and CRGrid. Every flag gets an editable item_barcode. For
        /// example, "CHGrid" yields three columns at orderIndex 6, while "POGrid" yields only
        /// item_barcode at orderIndex 9.
        /// </summary>
        private List<t_sys_grid_column_setting> SheetCommonGridPatternCols(string gridFlag, int orderIndex, ref t_sys_grid_column_setting qtyCol)
        {
            List<t_sys_grid_column_setting> dtlCols = new List<t_sys_grid_column_setting>();
            if (gridFlag != "SOGrid" && gridFlag != "SSGrid" && gridFlag != "PIGrid" && gridFlag != "POGrid" && gridFlag != "ROGrid" && gridFlag != "RIGrid" && gridFlag != "DIGrid" && gridFlag != "DOGrid" && gridFlag != "DYGrid" && gridFlag != "RTGrid")
            {
                if (dtlCols.FirstOrDefault(e => e.field == "color_name") == null)
                {
                    dtlCols.Add(new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "color_name",
                        title = "花色",
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = @"",
                        editor = @"span",
                        editable = "0",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = orderIndex,
                        operId = @""
                    });
                }
                if (dtlCols.FirstOrDefault(e => e.field == "size_name") == null)
                {
                    dtlCols.Add(new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "size_name",
                        title = "尺码",
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = @"",
                        editor = @"span",
                        editable = "0",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = orderIndex,
                        operId = @""
                    });
                }
            }
            dtlCols.Add(new t_sys_grid_column_setting
            {
                flag = gridFlag,
                field = "item_barcode",
                title = "子码",
                width = 150,
                align = "left",
                halign = "center",
                formatter = @"",
                editor = @"span",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = orderIndex,
                operId = @""
            });
            // Changes the caller's existing real_qty column object in place; this is the only
            // change DealColumns makes to an entry already in cols, and it throws if qtyCol is
            // null.
            qtyCol.editor = "edRealQtyNumber";
            return dtlCols;
        }

        /// <summary>
        /// Returns color_name and size_name as non-editable and item_barcode as editable, all at
        /// the given orderIndex, without touching any real_qty column.
        /// </summary>
        private List<t_sys_grid_column_setting> SheetYPGridPatternCols(string gridFlag, int orderIndex)
        {
            return new List<t_sys_grid_column_setting>{
                new t_sys_grid_column_setting
                {
                    flag = gridFlag,
                    field = "color_name",
                    title = "花色",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = @"",
                    editor = @"span",
                    editable = "0",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = orderIndex,
                    operId = @""
                },
                new t_sys_grid_column_setting
                {
                    flag = gridFlag,
                    field = "size_name",
                    title = "尺码",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = @"",
                    editor = @"span",
                    editable = "0",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = orderIndex,
                    operId = @""
                },
                new t_sys_grid_column_setting
                {
                    flag = gridFlag,
                    field = "item_barcode",
                    title = "子码",
                    width = 150,
                    align = "left",
                    halign = "center",
                    formatter = @"",
                    editor = @"span",
                    editable = "1",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = orderIndex,
                    operId = @""
                }
            };
        }

        /// <summary>
        /// Same three columns as SheetYPGridPatternCols, except that color_name and size_name are
        /// marked editable ("1").
        /// </summary>
        private List<t_sys_grid_column_setting> SheetPDGridPatternCols(string gridFlag, int orderIndex)
        {
            return new List<t_sys_grid_column_setting>{
                new t_sys_grid_column_setting
                {
                    flag = gridFlag,
                    field = "color_name",
                    title = "花色",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = @"",
                    editor = @"span",
                    editable = "1",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = orderIndex,
                    operId = @""
                },
                new t_sys_grid_column_setting
                {
                    flag = gridFlag,
                    field = "size_name",
                    title = "尺码",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = @"",
                    editor = @"span",
                    editable = "1",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = orderIndex,
                    operId = @""
                },
                new t_sys_grid_column_setting
                {
                    flag = gridFlag,
                    field = "item_barcode",
                    title = "子码",
                    width = 150,
                    align = "left",
                    halign = "center",
                    formatter = @"",
                    editor = @"span",
                    editable = "1",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = orderIndex,
                    operId = @""
                }
            };
        }
    }
    /// <summary>
    /// Handler returned for GridPattern.Standard.
    /// </summary>
    public class StandardGridPatternCollumn : BaseGridPatternCollumn
    {

        public StandardGridPatternCollumn(string gridFlag) : base(gridFlag) { }

        private void SheetCommonGridPatternCols(ref t_sys_grid_column_setting qtyCol)
        {
            qtyCol.editor = "edRealQtyNumberForStandard";
        }


        /// <summary>
        /// Leaves cols exactly as passed for every grid flag.
        /// </summary>
        public override void DealColumns(List<t_sys_grid_column_setting> cols)
        {
            
        }
    }
}
