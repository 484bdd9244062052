/*
 * Exposes a report through BaseReportController by supplying RptVipFenxiaoBindQueryAppService to
 * the base; every action and its request handling come from the base class unchanged.
 */
using System.Web.Http;
using System.Web.Http.Controllers;
using Newtonsoft.Json.Linq;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.WebApi.Vip
{
    /// <summary>
    /// 查询绑定粉丝信息
    /// </summary>
    public class RptVipFenxiaoBindQueryController : BaseReportController<RptVipFenxiaoBindQueryDTO>
    {
        public RptVipFenxiaoBindQueryController()
            : base(new RptVipFenxiaoBindQueryAppService())
        {

        }


    }
}
