/*
 * Appends timestamped messages to a daily text file in an Offline_Log folder under the
 * application's base directory.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Text;

using System.IO;

namespace EVMETOR.ESHOP5.Application.KZ
{
    /// <summary>
    ///     kz应用服务实现
    /// </summary>
    public class KZAppService : BaseAppService
    {        
        private static string logPath = String.Empty;
        private static string logFielPrefix = String.Empty;

        /// <summary>
        /// 离线日志路径
        /// </summary>
        public static string LogPath
        {
            // Each read reassigns the field from the application domain's base directory, so a get
            // returns that directory rather than a value set earlier.
            get
            {
                logPath = System.AppDomain.CurrentDomain.BaseDirectory;
                return logPath;
            }
            set
            {
                logPath = value;
            }
        }

        public static string LogFielPrefix
        {
            get { return logFielPrefix; }
            set { logFielPrefix = value; }
        }

        /// <summary>
        /// Writes one entry to Offline_Log\yyyyMMdd.txt, creating the folder first when it is
        /// absent, and appends in GB2312. Any exception is swallowed, so a logging failure never
        /// reaches the caller.
        /// </summary>
        public void WriteLog(string msg)
        {
            try
            {
                //创建当前日志文件名
                string LogFile = LogPath + @"Offline_Log\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";//新建文件存放位置:当前程序根目录下
                if (!System.IO.Directory.Exists(LogPath + @"Offline_Log\"))
                {
                    System.IO.Directory.CreateDirectory(LogPath + @"Offline_Log\"); //当前程序根目录下建立日志文件夹
                }

                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(LogFile, true, Encoding.GetEncoding("GB2312")))
                {
                    // The message ends with "\r\n" and WriteLine adds another line break, so
                    // entries are separated by a blank line.
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg + "\r\n");
                    sw.Close();
                }
            }
            catch
            { }
        }

    }

}
