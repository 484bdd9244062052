/*
 * Exposes a report through BaseReportController by supplying RptVipFenxiaoBindSummaryAppService to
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
    /// 粉丝绑定分析
    /// </summary>
    public class RptVipFenxiaoBindSummaryController : BaseReportController<RptVipFenxiaoBindSummaryDTO>
    {
        public RptVipFenxiaoBindSummaryController()
            : base(new RptVipFenxiaoBindSummaryAppService())
        {

        }


    }
}
