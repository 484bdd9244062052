using System.Linq;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    /// <summary>
    /// 多选查询条件：前台复选框传来的数组值（如 orderStatus:["0","1"]）在执行 action 前转为逗号分隔的字符串（"0,1"），
    /// 与单据查询按逗号拆分条件的写法一致
    /// </summary>
    public class MultiCheckActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            foreach (JObject data in actionContext.ActionArguments.Values.OfType<JObject>())
            {
                foreach (JProperty prop in data.Properties().Where(p => p.Value.Type == JTokenType.Array && p.Value.Children().All(v => v is JValue)).ToList())
                {
                    var values = prop.Value.Children<JValue>().Select(v => v.ToString());
                    prop.Value = new JValue(string.Join(",", values));
                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}
