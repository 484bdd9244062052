using System.Web;
using System.Web.Http;
using System.Web.Routing;
using System.Web.SessionState;
using EVMETOR.ESHOP5.WebApi;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// The web app's start (Global.asax → WebApiConfig.Register): the route api/{controller}/{action} and a handler
    /// that asks for the ASP.NET session, where the logged-in operator (GlobalContext.Gvar) lives.
    /// </summary>
    public class WebApiStartTests
    {
        public WebApiStartTests()
        {
            TestSession.End();
        }

        private class Request : HttpRequestBase
        {
            private readonly string _path;
            public Request(string path) { _path = path; }
            public override string AppRelativeCurrentExecutionFilePath { get { return _path; } }
            public override string PathInfo { get { return ""; } }
        }

        private class Context : HttpContextBase
        {
            private readonly HttpRequestBase _request;
            public Context(string path) { _request = new Request(path); }
            public override HttpRequestBase Request { get { return _request; } }
        }

        [Fact]
        public void Register_RoutesControllerAndActionToASessionHandler()
        {
            WebApiConfig.Register(new HttpConfiguration());
            var context = new Context("~/api/RptStockQueryItem/Query");

            RouteData routeData = RouteTable.Routes.GetRouteData(context);

            Assert.Equal("RptStockQueryItem", routeData.Values["controller"]);
            Assert.Equal("Query", routeData.Values["action"]);
            Assert.IsAssignableFrom<IRequiresSessionState>(routeData.RouteHandler.GetHttpHandler(new RequestContext(context, routeData)));
        }
    }
}
