/*
 * Caches Web API action response bodies in the shared ASP.NET runtime cache, keyed by operator,
 * controller and action name. OnActionExecuting builds the key, stores it in the request
 * properties and, on a hit, answers with the cached string as JSON instead of running the action.
 * OnActionExecuted reads that key back, stores the response body with a sliding expiration, and
 * records the key in the session list "MyCache". The key handoff through request properties means
 * caching only happens after OnActionExecuting has run for the same request.
 */
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace EVMETOR.ESHOP5.WebApi
{
    /// <summary>
    /// 接口结果缓存
    /// </summary>
    public class WebApiOutputCacheAttribute : ActionFilterAttribute
    {
        //webapi缓存
        private static readonly System.Web.Caching.Cache WebApiCache = System.Web.HttpRuntime.Cache;
        //缓存时间
        private int _timespan; 

        /// <summary>
        /// The value is in seconds; zero or less turns off both lookup and storing.
        /// </summary>
        public WebApiOutputCacheAttribute(int timespan) { _timespan = timespan; }   

        public override void OnActionExecuting(HttpActionContext ac)
        {
            if (ac != null && GlobalContext.Gvar!=null && _timespan > 0)
            {
                // For operator 7, controller Order and action List the key is "7_Order_List", so
                // calls with different arguments share one entry.
                var cachekey = GlobalContext.Gvar.OperId + "_" +ac.ControllerContext.ControllerDescriptor.ControllerName + "_" + ac.ActionDescriptor.ActionName;
                // Saved before the lookup so OnActionExecuted can reuse the same key for storing.
                ac.Request.Properties["WebApiOutputCacheKey"] = cachekey;
                if (!string.IsNullOrEmpty(cachekey))
                {
                    if (WebApiCache.Get(cachekey) != null)
                    {
                        var response = ac.ControllerContext.Request.CreateResponse();
                        var value = WebApiCache.Get(cachekey);
                        //使用json格式
                        response.Content = new StringContent(value.ToString(), System.Text.Encoding.UTF8, "text/json"); 
                        // Setting Response short-circuits the pipeline, so the action does not
                        // run.
                        ac.Response = response;
                        return;
                    }
                }
            }
            base.OnActionExecuting(ac);
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // The key is carried in the request properties, so it is empty when OnActionExecuting
            // skipped key building and no caching happens.
            object cachekeyValue;
            var cachekey = actionExecutedContext.Request.Properties.TryGetValue("WebApiOutputCacheKey", out cachekeyValue) ? cachekeyValue as string : null;
            if (!string.IsNullOrEmpty(cachekey))
            {
                // An existing entry is left untouched rather than replaced.
                if (WebApiCache.Get(cachekey) == null)
                {
                    // The sliding expiration drops an entry after _timespan seconds without
                    // access, e.g. 30 gives TimeSpan(0,0,30).
                    if (_timespan > 0)
                    {
                        // load content from the action result
                        string content = actionExecutedContext.Response.Content.ReadAsStringAsync().Result;
                        //缓存读取的结果 && 设置过期时间
                        WebApiCache.Add(cachekey, content, null,
                            System.Web.Caching.Cache.NoAbsoluteExpiration,
                            new TimeSpan(0, 0, _timespan), System.Web.Caching.CacheItemPriority.Normal, null);
                        // Each session keeps a list of every key it cached, without duplicates.
                        var ls = System.Web.HttpContext.Current.Session["MyCache"] as System.Collections.Generic.List<string>;
                        if (ls == null)
                        {
                            ls = new System.Collections.Generic.List<string>();
                            System.Web.HttpContext.Current.Session["MyCache"] = ls;
                        }

                        if (!ls.Contains(cachekey))
                        {
                            ls.Add(cachekey);
                        }
                    }
                }
            }    
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
