/*
 * Web API filter that stops export requests when the application service reports export as
 * disabled. It reads the controller name from route data and checks it against a fixed list of
 * report controllers. If the controller is listed and DisableExport is true, the filter sets a
 * JSON ExportResponseDTO with success false as the response, so the action never runs. Any other
 * controller passes through untouched.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace EVMETOR.ESHOP5.WebApi
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class ExportAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Controllers whose actions are export-gated; Contains matches names exactly and
        /// case-sensitively.
        /// </summary>
        private static string[] authorizeCollect = new string[] { "RptStockQueryItem", "RptStockQueryWS", "RptStockQueryClass", "RptStockQueryBrand"
                                                                , "RptStockQueryBranch", "RptStockQueryWSNoneSubSum", "RptStockQueryBigClass"
                                                                , "RptStockQuerySupply", "RptBatchStockQuery" , "RptVipInfoQuery", "RptBranchItemQuery", "RptItemQuery"};

        /// <summary>
        /// Built only on first access, so the service is created only when a listed controller is
        /// hit.
        /// </summary>
        private Lazy<BaseAppService> appService = new Lazy<BaseAppService>();

        /// <summary>
        /// 判断是否导出操作权限
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            string controllerName = actionContext.ControllerContext.RouteData.Values["controller"].ToString();

            // The && short-circuit keeps appService unevaluated for controllers not in the list.
            if (authorizeCollect.Contains(controllerName) && appService.Value.DisableExport == true)
            {
                ExportResponseDTO response = new ExportResponseDTO();
                response.success = false;
                response.message = "您的系统暂不支持导出功能!";

                // CreateResponse without arguments gives status 200, so callers must read success
                // in the body.
                var resp = actionContext.ControllerContext.Request.CreateResponse();
                resp.Content = new StringContent(JsonConvert.SerializeObject(response), Encoding.UTF8, "text/json");
                // Assigning Response here short-circuits the pipeline before the action executes.
                actionContext.Response = resp;
            }
        }
    }
}
