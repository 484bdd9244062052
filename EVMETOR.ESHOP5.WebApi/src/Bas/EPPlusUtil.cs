using System;
using System.Data;
using System.IO;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.WebApi.Bas
{
    /// <summary>
    /// 分批导出：按 TotalCount 分批向 AppendData 取数（起止序号），写成每个最多 MaxSheetSize 行的 Excel，压缩为 FileName.zip
    /// </summary>
    public class EPPlusUtil
    {
        /// <summary>每批取数的行数</summary>
        private const int BatchSize = 10000;

        public string FileName { get; set; }

        public int TotalCount { get; set; }

        public int MaxSheetSize { get; set; } = 30000;

        /// <summary>取第 startIndex+1 至 endIndex 行；第一批的列名即表头，以后各批按列位置接上</summary>
        public event Func<int, int, DataTable> AppendData;

        /// <summary>写入 dir，返回压缩文件名；没有数据时返回 null</summary>
        public string SaveToZip(string dir)
        {
            DataTable all = null;
            for (int start = 0; start < TotalCount && AppendData != null; start += BatchSize)
            {
                DataTable part = AppendData(start, Math.Min(start + BatchSize, TotalCount));
                if (part == null) continue;
                if (all == null) all = part;
                else foreach (DataRow row in part.Rows) all.Rows.Add(row.ItemArray);
            }
            if (all == null) return null;
            string filePath = null;
            ExcelHelper.GenerateExcelXLSXZip(all, Path.Combine(dir, FileName + ".xlsx"), MaxSheetSize, ref filePath);
            return Path.GetFileName(filePath);
        }
    }
}
