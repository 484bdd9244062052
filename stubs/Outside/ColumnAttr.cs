// Stands in for: Foundation.Attr.ColumnAttr, the column-description attribute of a grid library
// that no registry serves. The phone report DTOs mark their columns with it; it only carries the
// values they set.
using System;

namespace Foundation.Attr
{
    /// <summary>报表列描述：数据字段、显示名、列宽、列序与显示方式</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttr : Attribute
    {
        public string DataIndex { get; set; }
        public string DisplayName { get; set; }
        public string ColumnKey { get; set; }
        public string ColumnType { get; set; }
        public bool DefaultColumn { get; set; }
        public bool DefaultSort { get; set; }
        public int ClientColumnIndex { get; set; }
        public int Width { get; set; }
    }
}
