using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// Web API 路由与格式化器
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // 控制器的动作按名称调用：api/{controller}/{action}，参数取请求正文（JObject）或查询串。
            // 请求带 Session：登录信息 GlobalContext.Gvar 保存在 Session 中
            RouteTable.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}").RouteHandler = new SessionRouteHandler();

            // 只用 JSON（Newtonsoft）：JObject 正文与应答均为 JSON
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }

        /// <summary>
        /// 带 Session 的 Web API 处理程序（IRequiresSessionState 使 SessionStateModule 为请求载入 Session）
        /// </summary>
        private class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            public SessionControllerHandler(RouteData routeData) : base(routeData)
            {
            }
        }

        private class SessionRouteHandler : HttpControllerRouteHandler
        {
            protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return new SessionControllerHandler(requestContext.RouteData);
            }
        }
    }
}
