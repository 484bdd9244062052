using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.Tests
{
    /// <summary>
    /// Logs an operator in for a test as the web app's login leaves it: an HttpContext whose ASP.NET session holds
    /// GlobalContext.Gvar. Every test that touches System.Web goes through here first (the "sql" collection's
    /// fixture does so for its tests).
    /// </summary>
    public static class TestSession
    {
        static TestSession()
        {
            // Mono's System.Web (and System.Web.Services) takes over the configuration system the first time it starts,
            // and outside a web host that one can't read the test host's config file: a client one is put back.
            new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            if (configSystem != null && client != null) configSystem.SetValue(null, Activator.CreateInstance(client, true));
        }

        /// <summary>A request with an empty session and nobody logged in.</summary>
        public static void Start()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        }

        /// <summary>A request whose session holds a logged-in operator (the administrator at head office by default).</summary>
        public static GlobalVar LogIn(string operId = GlobalVar.AdminId, string branchNo = GlobalVar.HeadBranchId)
        {
            Start();
            var gvar = new GlobalVar { OperId = operId, OperName = "test", LoginBranchNo = branchNo, OperGuid = Guid.NewGuid().ToString() };
            GlobalContext.Gvar = gvar;
            return gvar;
        }

        public static void End()
        {
            HttpContext.Current = null;
        }
    }
}
