using System;
using System.IO;

namespace EVMETOR.Common
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileOper
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// 追加一行带时间的文件日志，写在程序目录下的 Log 目录，每天一个文件
        /// </summary>
        public static void WriteLog(string message)
        {
            string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (_lock)
            {
                Directory.CreateDirectory(logDir);
                File.AppendAllText(Path.Combine(logDir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
