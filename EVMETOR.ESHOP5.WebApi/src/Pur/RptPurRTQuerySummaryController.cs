/*
 * Pairs RptPurRTQuerySummaryDTO with BaseGroupReportController; the class itself declares only a
 * constructor.
 */
using EVMETOR.ESHOP5.Application.Pur;
using System.Net.Http;
using System.Web.Http;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class RptPurRTQuerySummaryController : BaseGroupReportController<RptPurRTQuerySummaryDTO>
    {
        /// <summary>
        /// Each controller instance receives a newly built RptPurRTQuerySummaryAppService.
        /// </summary>
        public RptPurRTQuerySummaryController()
            : base(new RptPurRTQuerySummaryAppService())
        { }
    }
}
