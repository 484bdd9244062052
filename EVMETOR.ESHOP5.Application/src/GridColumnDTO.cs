/*
 * Column settings for a data grid. GridColumnExDTO adds row and column spans, which default to 1.
 */
namespace EVMETOR.ESHOP5.Application
{
    public class GridColumnDTO
    {
        public string flag { get; set; }//DataGrid标识符
        public string field { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Nullable settings stay null when unset, unlike dataType, which falls back to its enum
        /// default.
        /// </summary>
        public int? width { get; set; }
        public string align { get; set; }
        public string halign { get; set; }
        public string formatter { get; set; }
        public string editor { get; set; }
        public bool? sortable { get; set; }
        public bool? editable { get; set; }
        public bool? hidden { get; set; }
        public bool? checkbox { get; set; }
        /// <summary>
        /// A string rather than a bool, unlike the other yes/no settings.
        /// </summary>
        public string isPrint { get; set; }
        public string styler { get; set; }
        public int? orderIndex { get; set; }
        public string order { get; set; }
        public ColumnDataType dataType { get; set; }
    }
    public class GridColumnExDTO : GridColumnDTO
    {
        public int rowspan { get; set; }
        public int colspan { get; set; }
        /// <summary>
        /// Without this, both spans would be the int default of 0, not one cell.
        /// </summary>
        public GridColumnExDTO()
        {
            rowspan = 1;
            colspan = 1;
        }
    }

}
