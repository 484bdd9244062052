using System;
using System.Windows.Forms;
using EVMETOR.Common;

namespace EVMETOR.eShop.Tools
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：连接数据库后打开监控中心主窗体
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            DBCommon.DbConnect();
            Application.Run(new FrmMain());
        }
    }
}
