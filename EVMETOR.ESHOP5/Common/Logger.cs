using System;
using System.IO;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 日志：按日写入程序目录下 Log\yyyy-MM-dd.log
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();

        public static void Debug(object message)
        {
            Write("DEBUG", Convert.ToString(message), null);
        }

        public static void Info(object message)
        {
            Write("INFO", Convert.ToString(message), null);
        }

        public static void Error(string message)
        {
            Write("ERROR", message, null);
        }

        public static void Error(Exception ex)
        {
            Write("ERROR", ex == null ? string.Empty : ex.Message, ex);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            if (ex != null)
            {
                sb.AppendLine().Append(ex);
            }
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (Sync)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), sb.AppendLine().ToString(), Encoding.UTF8);
            }
        }
    }

    /// <summary>
    /// 日志工厂：返回写入 Logger 的日志对象
    /// </summary>
    public static class LogerFactory
    {
        public static Log CreateLog()
        {
            return new Log();
        }

        /// <summary>
        /// 日志对象
        /// </summary>
        public class Log
        {
            public void Error(Exception ex, string message)
            {
                Logger.Error(message, ex);
            }
        }
    }
}
