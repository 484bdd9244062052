using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 文本文件导入导出：每行一条记录，列以制表符、逗号或空格分隔
    /// </summary>
    public static class TxtHelper
    {
        private static readonly char[] Separators = new[] { '\t', ',', ' ' };

        /// <summary>
        /// 读取文本文件为 DataTable；有表头时首行为列名，否则列名为 Column1、Column2…；空行跳过
        /// </summary>
        public static DataTable GetDatatable(string filePath, bool hasColumnHeader)
        {
            string[] lines = File.ReadAllLines(filePath, Encoding.Default)
                .Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
            DataTable dt = new DataTable();
            if (lines.Length == 0) return dt;
            string[][] rows = lines.Select(l => l.Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray()).ToArray();
            int width = rows.Max(r => r.Length);
            for (int c = 0; c < width; c++)
            {
                string name = hasColumnHeader && c < rows[0].Length ? rows[0][c] : null;
                if (string.IsNullOrEmpty(name) || dt.Columns.Contains(name)) name = "Column" + (c + 1);
                dt.Columns.Add(name, typeof(string));
            }
            for (int r = hasColumnHeader ? 1 : 0; r < rows.Length; r++)
            {
                DataRow dr = dt.NewRow();
                for (int c = 0; c < rows[r].Length; c++) dr[c] = rows[r][c];
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// 把 DataTable 写成制表符分隔的文本文件（首行为列名），成功返回 true
        /// </summary>
        public static bool DataTableToTxt(DataTable dt, string filePath, string encodingName)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            using (StreamWriter sw = new StreamWriter(filePath, false, Encoding.GetEncoding(encodingName)))
            {
                sw.WriteLine(string.Join("\t", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow dr in dt.Rows)
                {
                    sw.WriteLine(string.Join("\t", dr.ItemArray.Select(v => v == null || v is DBNull ? string.Empty : v.ToString())));
                }
            }
            return true;
        }
    }
}
