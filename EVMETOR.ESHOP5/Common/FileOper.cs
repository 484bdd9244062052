using System;
using System.IO;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileOper
    {
        /// <summary>
        /// 在日志文件末尾追加一行（带时间）
        /// </summary>
        public static void WriteLog(string filePath, string message)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.AppendAllText(filePath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine), Encoding.UTF8);
        }
    }
}
