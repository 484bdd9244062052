using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Excel 导入导出（NPOI）：.xls 用 HSSF，.xlsx 用 XSSF
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 横排尺码导出时保留的尺码组列名
        /// </summary>
        public const string name_of_size_group_column = "size_group";

        private const string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        #region 导出

        /// <summary>
        /// 按列定义导出对象列表（is2007 为 true 时写 .xlsx，否则写 .xls）
        /// </summary>
        public static void GenerateExcel<T>(List<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string filePath, bool is2007)
        {
            IWorkbook book = is2007 ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            CellWriter writer = new CellWriter(book, styles);
            WriteHeader(sheet, 0, columns.Select(c => c.title).ToList(), writer);
            Dictionary<string, PropertyInfo> props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            int r = 1;
            foreach (T row in rows)
            {
                IRow excelRow = sheet.CreateRow(r++);
                for (int i = 0; i < columns.Count; i++)
                {
                    ExcelColumn col = columns[i];
                    PropertyInfo p;
                    object value = col.field != null && props.TryGetValue(col.field, out p) ? p.GetValue(row, null) : null;
                    writer.Write(excelRow.CreateCell(i), Format(value, col, formatters), col.formatter);
                }
            }
            SetWidths(sheet, columns);
            Save(book, filePath);
        }

        /// <summary>
        /// 按列定义导出对象列表为 .xlsx
        /// </summary>
        public static void GenerateExcelXLSX<T>(List<T> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string filePath)
        {
            GenerateExcel(rows, columns, formatters, styles, filePath, true);
        }

        /// <summary>
        /// 导出对象列表：列取自属性上的 ExcelColumnAttribute（无此特性时用全部属性名）；扩展名 .xlsx 时写 2007 格式
        /// </summary>
        public static void GenerateExcel<T>(List<T> rows, string filePath)
        {
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var tagged = props.Select(p => new { p, a = (ExcelColumnAttribute)Attribute.GetCustomAttribute(p, typeof(ExcelColumnAttribute)) })
                .Where(x => x.a != null).OrderBy(x => x.a.OrderIndex).ToList();
            List<ExcelColumn> columns = tagged.Count > 0
                ? tagged.Select(x => new ExcelColumn { field = x.p.Name, title = x.a.Title, orderIndex = x.a.OrderIndex }).ToList()
                : props.Select((p, i) => new ExcelColumn { field = p.Name, title = p.Name, orderIndex = i }).ToList();
            GenerateExcel(rows, columns, null, null, filePath, IsXlsx(filePath));
        }

        /// <summary>
        /// 导出 DataTable（列标题取 Caption）；扩展名 .xlsx 时写 2007 格式
        /// </summary>
        public static void GenerateExcel(this DataTable dt, string filePath)
        {
            WriteTable(dt, filePath, IsXlsx(filePath));
        }

        /// <summary>
        /// 导出 DataTable 为 .xlsx
        /// </summary>
        public static void GenerateExcelXLSX(DataTable dt, string filePath)
        {
            WriteTable(dt, filePath, true);
        }

        /// <summary>
        /// 导出导入失败的编码及其所在行
        /// </summary>
        public static void GenerateExcel(List<string> invalidNos, List<int> rowNos, string filePath, string gridPattern)
        {
            IWorkbook book = IsXlsx(filePath) ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            CellWriter writer = new CellWriter(book, null);
            WriteHeader(sheet, 0, new List<string> { "行号", gridPattern == "SerialNumber" ? "款号" : "编码", "说明" }, writer);
            for (int i = 0; i < invalidNos.Count; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                if (rowNos != null && i < rowNos.Count)
                {
                    row.CreateCell(0).SetCellValue(rowNos[i]);
                }
                row.CreateCell(1).SetCellValue(invalidNos[i]);
                row.CreateCell(2).SetCellValue("不存在或不能导入");
            }
            Save(book, filePath);
        }

        /// <summary>
        /// 导出单据：先写表头信息（每项一行“名称：值”），空一行后写明细；
        /// 明细列按 field 找 DataTable 的列，找不到时按 title 找（列已改名为标题的情况）
        /// </summary>
        public static void GenerateExcel(Dictionary<string, string> header, DataTable dt, List<ExcelColumn> columns, Dictionary<string, string> styles, string filePath)
        {
            IWorkbook book = IsXlsx(filePath) ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            CellWriter writer = new CellWriter(book, styles);
            int r = 0;
            if (header != null && header.Count > 0)
            {
                foreach (KeyValuePair<string, string> kv in header)
                {
                    IRow row = sheet.CreateRow(r++);
                    row.CreateCell(0).SetCellValue(kv.Key);
                    row.CreateCell(1).SetCellValue(kv.Value ?? string.Empty);
                }
                r++;
            }
            List<ExcelColumn> cols = columns.OrderBy(c => c.orderIndex).ToList();
            WriteHeader(sheet, r++, cols.Select(c => c.title).ToList(), writer);
            List<DataColumn> dataCols = cols.Select(c => FindColumn(dt, c)).ToList();
            foreach (DataRow dr in dt.Rows)
            {
                IRow row = sheet.CreateRow(r++);
                for (int i = 0; i < cols.Count; i++)
                {
                    object value = dataCols[i] == null ? null : dr[dataCols[i]];
                    writer.Write(row.CreateCell(i), value, cols[i].formatter);
                }
            }
            SetWidths(sheet, cols);
            Save(book, filePath);
        }

        /// <summary>
        /// 横排尺码导出：fixedFields 中的列（不分大小写）为固定列，表头占两行；
        /// 其余列为尺码列，第一行合并为“尺码”，第二行为各尺码
        /// </summary>
        public static bool SizeHorizontalExport(bool ch, string filePath, string[] filterNames, DataTable dataSource, ref string error)
        {
            try
            {
                IWorkbook book = ch ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
                ISheet sheet = book.CreateSheet("Sheet1");
                CellWriter writer = new CellWriter(book, null);
                HashSet<string> fixedSet = new HashSet<string>(filterNames ?? new string[0], StringComparer.OrdinalIgnoreCase);
                IRow top = sheet.CreateRow(0);
                IRow second = sheet.CreateRow(1);
                int firstSize = -1, lastSize = -1;
                for (int i = 0; i < dataSource.Columns.Count; i++)
                {
                    DataColumn dc = dataSource.Columns[i];
                    string title = string.IsNullOrEmpty(dc.Caption) ? dc.ColumnName : dc.Caption;
                    if (fixedSet.Contains(dc.ColumnName))
                    {
                        writer.WriteHeader(top.CreateCell(i), title);
                        writer.WriteHeader(second.CreateCell(i), string.Empty);
                        sheet.AddMergedRegion(new CellRangeAddress(0, 1, i, i));
                    }
                    else
                    {
                        if (firstSize < 0) firstSize = i;
                        lastSize = i;
                        writer.WriteHeader(top.CreateCell(i), "尺码");
                        writer.WriteHeader(second.CreateCell(i), title);
                    }
                }
                if (firstSize >= 0 && lastSize > firstSize)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(0, 0, firstSize, lastSize));
                }
                int r = 2;
                foreach (DataRow dr in dataSource.Rows)
                {
                    IRow row = sheet.CreateRow(r++);
                    for (int i = 0; i < dataSource.Columns.Count; i++)
                    {
                        writer.Write(row.CreateCell(i), dr[i], null);
                    }
                }
                Save(book, filePath);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 大数据量导出：每 maxRows 行写一个 .xlsx（文件名加序号），再全部压缩到同名 .zip，filePath 返回 zip 路径
        /// </summary>
        public static void GenerateExcelXLSXZip(DataTable dt, string writePath, int maxRows, ref string filePath)
        {
            string dir = Path.GetDirectoryName(writePath);
            string name = Path.GetFileNameWithoutExtension(writePath);
            string zipPath = Path.Combine(dir, name + ".zip");
            if (maxRows <= 0) maxRows = dt.Rows.Count;
            List<string> parts = new List<string>();
            int count = dt.Rows.Count == 0 ? 1 : (dt.Rows.Count + maxRows - 1) / maxRows;
            for (int n = 0; n < count; n++)
            {
                DataTable part = dt.Clone();
                for (int i = n * maxRows; i < Math.Min(dt.Rows.Count, (n + 1) * maxRows); i++)
                {
                    part.ImportRow(dt.Rows[i]);
                }
                string partPath = Path.Combine(dir, count == 1 ? name + ".xlsx" : string.Format("{0}_{1}.xlsx", name, n + 1));
                WriteTable(part, partPath, true);
                parts.Add(partPath);
            }
            if (File.Exists(zipPath)) File.Delete(zipPath);
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string p in parts)
                {
                    zip.CreateEntryFromFile(p, Path.GetFileName(p));
                    File.Delete(p);
                }
            }
            filePath = zipPath;
        }

        #endregion

        #region 导入

        /// <summary>
        /// 读取 Excel 的工作表为 DataTable（sheetName 为空时取第一个表）；
        /// 有表头时首行为列名，否则列名为 Column1、Column2…，全部行作数据
        /// </summary>
        public static DataTable GetDataTable(string filePath, bool hasColumnHeader, string sheetName = null)
        {
            IWorkbook book;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                book = WorkbookFactory.Create(fs);
            }
            ISheet sheet = string.IsNullOrEmpty(sheetName) ? book.GetSheetAt(0) : book.GetSheet(sheetName);
            DataTable dt = new DataTable(sheet.SheetName);
            DataFormatter fmt = new DataFormatter(CultureInfo.CurrentCulture);
            IFormulaEvaluator eval = book.GetCreationHelper().CreateFormulaEvaluator();
            int width = 0;
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row != null && row.LastCellNum > width) width = row.LastCellNum;
            }
            int start = sheet.FirstRowNum;
            IRow headerRow = sheet.GetRow(start);
            for (int c = 0; c < width; c++)
            {
                string name = null;
                if (hasColumnHeader && headerRow != null && headerRow.GetCell(c) != null)
                {
                    name = fmt.FormatCellValue(headerRow.GetCell(c), eval).Trim();
                }
                if (string.IsNullOrEmpty(name) || dt.Columns.Contains(name))
                {
                    name = "Column" + (c + 1);
                }
                dt.Columns.Add(name, typeof(string));
            }
            if (hasColumnHeader) start++;
            for (int r = start; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                DataRow dr = dt.NewRow();
                bool any = false;
                for (int c = 0; c < width; c++)
                {
                    ICell cell = row.GetCell(c);
                    if (cell == null) continue;
                    string v = fmt.FormatCellValue(cell, eval);
                    if (!string.IsNullOrWhiteSpace(v)) any = true;
                    dr[c] = v;
                }
                if (any) dt.Rows.Add(dr);
            }
            return dt;
        }

        #endregion

        #region 内部

        private static bool IsXlsx(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), ".xlsx", StringComparison.OrdinalIgnoreCase);
        }

        private static object Format(object value, ExcelColumn col, Dictionary<string, ExcelColumnFormatter> formatters)
        {
            if (formatters == null) return value;
            ExcelColumnFormatter f;
            if ((!string.IsNullOrEmpty(col.formatter) && formatters.TryGetValue(col.formatter, out f))
                || (col.field != null && formatters.TryGetValue(col.field, out f)))
            {
                return f(value);
            }
            return value;
        }

        private static DataColumn FindColumn(DataTable dt, ExcelColumn col)
        {
            if (col.field != null && dt.Columns.Contains(col.field)) return dt.Columns[col.field];
            if (col.title != null && dt.Columns.Contains(col.title)) return dt.Columns[col.title];
            return null;
        }

        private static void WriteTable(DataTable dt, string filePath, bool is2007)
        {
            IWorkbook book = is2007 ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName);
            CellWriter writer = new CellWriter(book, null);
            WriteHeader(sheet, 0, dt.Columns.Cast<DataColumn>().Select(c => string.IsNullOrEmpty(c.Caption) ? c.ColumnName : c.Caption).ToList(), writer);
            int r = 1;
            foreach (DataRow dr in dt.Rows)
            {
                IRow row = sheet.CreateRow(r++);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    writer.Write(row.CreateCell(i), dr[i], null);
                }
            }
            Save(book, filePath);
        }

        private static void WriteHeader(ISheet sheet, int rowIndex, List<string> titles, CellWriter writer)
        {
            IRow row = sheet.CreateRow(rowIndex);
            for (int i = 0; i < titles.Count; i++)
            {
                writer.WriteHeader(row.CreateCell(i), titles[i]);
            }
        }

        private static void SetWidths(ISheet sheet, List<ExcelColumn> columns)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i].width > 0)
                {
                    // 像素约 7 个为一个字符宽，单位为 1/256 字符
                    sheet.SetColumnWidth(i, Math.Min(255, columns[i].width / 7 + 1) * 256);
                }
            }
        }

        private static void Save(IWorkbook book, string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                book.Write(fs);
            }
        }

        /// <summary>
        /// 按值的类型写单元格：数值写数字（有样式时套用数字格式），日期按样式写文本
        /// </summary>
        private class CellWriter
        {
            private readonly IWorkbook _book;
            private readonly Dictionary<string, string> _styles;
            private readonly Dictionary<string, ICellStyle> _numberStyles = new Dictionary<string, ICellStyle>();
            private ICellStyle _headerStyle;

            public CellWriter(IWorkbook book, Dictionary<string, string> styles)
            {
                _book = book;
                _styles = styles ?? new Dictionary<string, string>();
            }

            public void WriteHeader(ICell cell, string title)
            {
                if (_headerStyle == null)
                {
                    _headerStyle = _book.CreateCellStyle();
                    IFont font = _book.CreateFont();
                    font.IsBold = true;
                    _headerStyle.SetFont(font);
                    _headerStyle.Alignment = HorizontalAlignment.Center;
                    _headerStyle.VerticalAlignment = VerticalAlignment.Center;
                }
                cell.SetCellValue(title ?? string.Empty);
                cell.CellStyle = _headerStyle;
            }

            public void Write(ICell cell, object value, string formatter)
            {
                if (value == null || value is DBNull) return;
                string style = null;
                if (!string.IsNullOrEmpty(formatter)) _styles.TryGetValue(formatter, out style);
                if (value is DateTime)
                {
                    cell.SetCellValue(((DateTime)value).ToString(string.IsNullOrEmpty(style) ? DefaultDateTimeFormat : style));
                    return;
                }
                if (value is decimal || value is double || value is float || value is int || value is long || value is short || value is byte)
                {
                    cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    if (!string.IsNullOrEmpty(style) && !style.Contains("y"))
                    {
                        ICellStyle cs;
                        if (!_numberStyles.TryGetValue(style, out cs))
                        {
                            cs = _book.CreateCellStyle();
                            cs.DataFormat = _book.CreateDataFormat().GetFormat(style);
                            _numberStyles[style] = cs;
                        }
                        cell.CellStyle = cs;
                    }
                    return;
                }
                cell.SetCellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
