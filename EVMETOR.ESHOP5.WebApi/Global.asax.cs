using System.Web;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Web API 应用程序入口（Global.asax）
    /// </summary>
    public partial class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            StartTimingtask();
        }

        protected void Application_End()
        {
            ShutDownTimingtask();
        }

        /// <summary>
        /// 定时任务的启停（App_Start/TimingtaskConfig.cs，随 Timingtask 一同编译）
        /// </summary>
        partial void StartTimingtask();

        partial void ShutDownTimingtask();
    }
}
