/*
 * Pairs RptBProfitSummaryDTO with BaseGroupReportController and hands the base a new
 * RptBProfitSummaryAppService. No other members are declared.
 */
using EVMETOR.ESHOP5.Common;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Rtm;
namespace EVMETOR.ESHOP5.WebApi.Rtm
{    
    public class RptBProfitSummaryController : BaseGroupReportController<RptBProfitSummaryDTO>
    {
        public RptBProfitSummaryController()
            : base(new RptBProfitSummaryAppService())
        {
        }
    }
}
