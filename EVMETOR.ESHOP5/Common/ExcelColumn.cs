using System;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 导出 Excel 的列定义
    /// </summary>
    public class ExcelColumn
    {
        /// <summary>字段名（属性名或 DataTable 列名）</summary>
        public string field { get; set; }
        /// <summary>列标题</summary>
        public string title { get; set; }
        /// <summary>列顺序</summary>
        public int? orderIndex { get; set; }
        /// <summary>列宽（像素）</summary>
        public int width { get; set; }
        /// <summary>格式类型，如 amount、price、qty、date、datetime，对应样式字典与格式化字典的键</summary>
        public string formatter { get; set; }
        /// <summary>对齐：left、center、right</summary>
        public string align { get; set; }
    }

    /// <summary>
    /// 标在属性上：导出 Excel 时的列标题与顺序
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelColumnAttribute : Attribute
    {
        public ExcelColumnAttribute(string title, int orderIndex)
        {
            Title = title;
            OrderIndex = orderIndex;
        }

        public string Title { get; private set; }

        public int OrderIndex { get; private set; }
    }

    /// <summary>
    /// 导出时把单元格的原值转换为显示值
    /// </summary>
    public delegate object ExcelColumnFormatter(object value);

    /// <summary>
    /// 导入列映射：文件中的列（source）对应到明细字段（dest）
    /// </summary>
    public class ImportColumnMap
    {
        /// <summary>导入文件中的列名</summary>
        public string source { get; set; }
        /// <summary>目标字段名</summary>
        public string dest { get; set; }
    }

    /// <summary>
    /// 导入时无效的商品记录
    /// </summary>
    public class InvalidItemDTO
    {
        public InvalidItemDTO(string itemNo, int rowNo, string reason)
        {
            item_no = itemNo;
            row_no = rowNo;
            reason_desc = reason;
        }

        [ExcelColumn("行号", 1)]
        public int row_no { get; set; }

        [ExcelColumn("商品编码", 2)]
        public string item_no { get; set; }

        [ExcelColumn("原因", 3)]
        public string reason_desc { get; set; }
    }
}
