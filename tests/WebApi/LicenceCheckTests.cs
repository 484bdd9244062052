using System;
using System.IO;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using System.Web.SessionState;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.WebApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.Tests.WebApi
{
    /// <summary>
    /// The licence check that guards the controllers (EvmetorAuthorizeAttribute on BaseController). The licence
    /// server named by the LicenseServerHost setting is this machine, where none runs: every check is refused.
    /// </summary>
    [Collection("HttpContext")]
    public class LicenceCheckTests : IDisposable
    {
        public LicenceCheckTests()
        {
            TestSession.End();
        }

        public void Dispose()
        {
            TestSession.End();
        }

        private static HttpActionContext Authorize(string action)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/RptStockQueryItem/" + action);
            var routeData = new HttpRouteData(new HttpRoute("api/{controller}/{action}"),
                new HttpRouteValueDictionary { { "controller", "RptStockQueryItem" }, { "action", action } });
            var context = new HttpActionContext(new HttpControllerContext(new HttpConfiguration(), routeData, request), new ReflectedHttpActionDescriptor());
            new EvmetorAuthorizeAttribute().OnAuthorization(context);
            return context;
        }

        private static JObject Body(HttpActionContext context)
        {
            return JObject.Parse(context.Response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>An operator logged in to a session, as the login leaves GlobalContext.Gvar.</summary>
        private static void LogIn(DateTime lastOnlineCheck)
        {
            TestSession.LogIn();
            HttpContext.Current.Session["doOnlineTime"] = lastOnlineCheck;
        }

        [Fact]
        public void Query_WithoutLoggedInOperator_AnswersLockFailed()
        {
            HttpActionContext context = Authorize("Query");

            JObject body = Body(context);
            Assert.True((bool)body["lockFailed"]);
            Assert.True((bool)body["isLoseGvar"]);
        }

        [Fact]
        public void Query_WhenTheOnlineCheckIsDue_IsRefusedByTheLicenceServer()
        {
            LogIn(DateTime.Now.AddMinutes(-2));

            HttpActionContext context = Authorize("Query");

            JObject body = Body(context);
            Assert.True((bool)body["lockFailed"]);
            Assert.False((bool)body["isLoseGvar"]);
            Assert.NotEqual("", (string)body["message"]);
        }

        [Fact]
        public void ActionOutsideTheGuardedList_IsNotChecked()
        {
            HttpActionContext context = Authorize("LoadSystemSetting");

            Assert.Null(context.Response);
        }
    }
}
