/*
 * Serves the outbound document query by giving the base report controller a new
 * RptTakeOutQueryAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 出库单据
    /// </summary>
    public class RptTakeOutQueryController : BaseReportController<RptTakeOutQueryDTO>
    {
        public RptTakeOutQueryController() : base(new RptTakeOutQueryAppService()) { }
    }
}
