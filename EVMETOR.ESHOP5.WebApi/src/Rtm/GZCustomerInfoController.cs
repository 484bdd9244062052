/*
 * Serves customer information reports over Web API by giving a new GZCustomerInfoAppService to
 * BaseReportController, typed on GZCustomerInfoDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 客户信息Api
    /// </summary>
    public class GZCustomerInfoController : BaseReportController<GZCustomerInfoDTO>
    {

        public GZCustomerInfoController() : base(new GZCustomerInfoAppService())
        {
          
        }
    }
}
