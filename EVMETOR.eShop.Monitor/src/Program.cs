/*
 * Process entry point: registers one AutoCheckService instance with the Windows service control
 * manager and blocks in ServiceBase.Run.
 */
using System.ServiceProcess;


namespace EVMETOR.eShop.Monitor
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        public static void Main()
        {

            ServiceBase[] ServicesToRun;


            ServicesToRun = new ServiceBase[]
            { 
				new AutoCheckService()  //自动检查服务
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
