/*
 * Serves the account reconciliation query summed per document, through the grouped report
 * controller base with a new RptWProfitSummaryAppService.
 */
using EVMETOR.ESHOP5.Application.Rtm;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// 往来对账查询（按单汇总）
    /// </summary>
    public class RptWProfitSummaryController : BaseGroupReportController<RptWProfitSummaryDTO>
    {
        public RptWProfitSummaryController() : base(new RptWProfitSummaryAppService()) { }
    }
}
