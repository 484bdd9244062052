/*
 * Exposes the report endpoints of BaseReportController for WScanOrderQueryDTO, with data supplied
 * by a WScanOrderQueryAppService.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.WeiXin;
using EVMETOR.ESHOP5.PublicComponent;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.WeiXin
{
    public class WScanOrderQueryController : BaseReportController<WScanOrderQueryDTO>
    {
        public WScanOrderQueryController() : base(new WScanOrderQueryAppService())
        {
        }
    }
}
