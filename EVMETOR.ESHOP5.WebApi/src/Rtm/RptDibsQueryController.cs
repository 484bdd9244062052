/*
 * Serves the RptDibsQuery sales report by giving the base report controller a new
 * RptDibsQueryAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 预计货销售查询
    /// </summary>
    public class RptDibsQueryController : BaseReportController<RptDibsQueryDTO>
    {
        public RptDibsQueryController() : base(new RptDibsQueryAppService()) { }
    }
}
